// Stand-in for the TFS client's VersionControlServer: history and items computed from the
// changesets of the collection file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionControlServer
    {
        private readonly List<Changeset> changesets;

        internal VersionControlServer(XElement collection)
        {
            changesets = collection.Elements("changeset").Select(c => new Changeset(c)).OrderBy(c => c.ChangesetId).ToList();
        }

        public int GetLatestChangesetId()
        {
            return changesets.Count > 0 ? changesets[changesets.Count - 1].ChangesetId : 0;
        }

        /// <summary>
        /// The changesets within versionFrom..versionTo that touch the path, each holding only the
        /// changes under it (none unless includeChanges), at most maxCount in the asked order.
        /// </summary>
        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
            VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode,
            bool generateDownloadUrls, bool sortAscending)
        {
            // The version, deletionId, slotMode and generateDownloadUrls arguments are ignored,
            // whereas the TFS client sends them to the server.
            int from = Resolve(versionFrom), to = Resolve(versionTo);
            var found = changesets
                .Where(c => c.ChangesetId >= from && c.ChangesetId <= to && (user == null || c.Committer == user))
                .Select(c => new Changeset(c, c.Changes.Where(change => Matches(change.Item.ServerItem, path, recursion)).ToArray()))
                .Where(c => c.Changes.Length > 0)
                .Select(c => includeChanges ? c : new Changeset(c, new Change[0]));
            return (sortAscending ? found : found.Reverse()).Take(maxCount).ToList();
        }

        /// <summary>
        /// Replays the changesets up to the version and returns the items under the path then, by
        /// deleted state and item type.
        /// </summary>
        public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion, DeletedState deletedState, ItemType itemType, bool generateDownloadUrls)
        {
            // generateDownloadUrls is ignored, since content comes from the collection file.
            int upTo = Resolve(version);
            var items = new Dictionary<string, Item>(StringComparer.OrdinalIgnoreCase);
            var deleted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var change in changesets.Where(c => c.ChangesetId <= upTo).SelectMany(c => c.Changes))
            {
                var serverItem = change.Item.ServerItem;
                if ((change.ChangeType & ChangeType.Delete) != 0)
                {
                    deleted.UnionWith(items.Keys.Where(p => Matches(p, serverItem, RecursionType.Full)));
                }
                else
                {
                    items[serverItem] = change.Item;
                    deleted.Remove(serverItem);
                }
            }

            return new ItemSet(items.Values
                .Where(i => Matches(i.ServerItem, path, recursion))
                .Where(i => deletedState == DeletedState.Any || (deletedState == DeletedState.Deleted) == deleted.Contains(i.ServerItem))
                .Where(i => itemType == ItemType.Any || i.ItemType == itemType)
                .OrderBy(i => i.ServerItem, StringComparer.OrdinalIgnoreCase)
                .ToArray());
        }

        /// <summary>
        /// None matches the path alone and Full adds everything below it; the client's OneLevel
        /// recursion has no counterpart here.
        /// </summary>
        private static bool Matches(string serverItem, string path, RecursionType recursion)
        {
            return string.Equals(serverItem, path, StringComparison.OrdinalIgnoreCase)
                || (recursion == RecursionType.Full && serverItem.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A spec of any other type, null included, counts as the latest changeset.
        /// </summary>
        private int Resolve(VersionSpec version)
        {
            var changeset = version as ChangesetVersionSpec;
            if (changeset != null)
            {
                return changeset.ChangesetId;
            }
            var date = version as DateVersionSpec;
            if (date != null)
            {
                return changesets.Where(c => c.CreationDate <= date.Date.ToUniversalTime()).Select(c => c.ChangesetId).DefaultIfEmpty(0).Max();
            }
            return GetLatestChangesetId();
        }
    }
}

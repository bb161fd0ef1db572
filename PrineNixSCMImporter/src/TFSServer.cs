/*
 * Adapts the TFS version-control client to the SCMServer interface. Connect must run first: it
 * builds and authenticates the project collection stored in Server, which GetService and every
 * query use. Queries translate the abstract enums and version specs into client types through
 * ConvertHelper, then call the VersionControlServer service. The changesets and items that come
 * back are converted in turn, with file contents downloaded only when download info was requested.
 * Unmapped enum values throw NotImplementedException in either direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Net;
using PrineNix.SCMImporter.Exceptions;
using Microsoft.TeamFoundation.Client;
using System.IO;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.VersionControl.Client;
using TFSItem = Microsoft.TeamFoundation.VersionControl.Client.Item;

namespace PrineNix.SCMImporter {
    class TFSServer : SCMServer {

        /// <summary>
        /// Null until Connect succeeds. GetService, and with it every query, dereferences it.
        /// </summary>
        private TfsTeamProjectCollection Server;

        /// <summary>
        /// With no user name, the collection relies on the UI credentials provider alone. With one,
        /// the explicit credentials are passed together with the provider. EnsureAuthenticated
        /// makes authentication happen here, so bad credentials fail in Connect rather than on the
        /// first query.
        /// </summary>
        public override void Connect(string url, string directory, string user, string password) {
            UICredentialsProvider provider = new UICredentialsProvider();

            // Debug.WriteLine is compiled only into debug builds.
            Debug.WriteLine("Url " + url);

            Uri uri = ParseUrl(url);

            if (String.IsNullOrEmpty(user)) {
                this.Server = new TfsTeamProjectCollection(uri, provider);
            }
            else {
                var credentials = GetCredentials(user, password);
                this.Server = new TfsTeamProjectCollection(uri, credentials, provider);
            }

            this.Server.EnsureAuthenticated();
        }

        /// <summary>
        /// An absolute, well-formed URL is used as given. Anything else is taken as the name of a
        /// registered configuration server, compared ignoring case, and that server's Uri is
        /// returned. When no name matches, ArgumentException is thrown.
        /// </summary>
        protected Uri ParseUrl(string url) {
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute)) {
                RegisteredConfigurationServer[] servers = RegisteredTfsConnections.GetConfigurationServers();
                // The first registered server with a matching name wins.
                RegisteredConfigurationServer server = servers.FirstOrDefault( (s) => {
                    return String.Equals(s.Name, url, StringComparison.OrdinalIgnoreCase);
                });

                if (server == null) {
                    throw new ArgumentException("The given URL is invalid and could not be found as a TFS instance.");
                }
                
				return server.Uri;
            }
            
            return new Uri(url);
        }

        protected ICredentials GetCredentials(string user, string password) {
            // Splits at the first backslash into domain and user: "dev\build" gives user "build"
            // in domain "dev". Without a backslash no domain is set, and a leading backslash gives
            // an empty domain.
            int pos = user.IndexOf('\\');
            if (pos >= 0) {
                string domain = user.Substring(0, pos);
                return new NetworkCredential(user.Substring(pos + 1), password, domain);
            }
            else {
                return new NetworkCredential(user, password);
            }
        }

        /// <summary>
        /// Normalizes to a server path rooted at "$/". Null or empty gives "$/", and "$/a" stays as
        /// it is. "/a", "./a" and a bare "a" all become "$/a".
        /// </summary>
        public override string PreparePath(string path) {
            if (String.IsNullOrEmpty(path))
                return "$/";

            if (path.StartsWith("$/"))
                return path;

            if (path.StartsWith("/"))
                return "$" + path;

            if (path.StartsWith("./"))
                return "$" + path.Substring(1);

            return "$/" + path;
        }

        /// <summary>
        /// Wraps the date in the private DateVersionSpec, which ConvertHelper later turns into the
        /// client's date spec.
        /// </summary>
        public override VersionSpec GetFirstVersionAfter(DateTime dt) {
            return new DateVersionSpec(dt);
        }
        
        /// <summary>
        /// The converted start spec serves both as the version to look at and as the lower bound,
        /// with Latest as the upper bound. Ascending sort returns the oldest changeset first, a
        /// null user leaves results unfiltered by committer, and maxCount caps the number returned.
        /// Results are converted into a list at once, so any requested file downloads happen during
        /// this call.
        /// </summary>
        public override IEnumerable<ChangeSet> QueryFileHistory(string path, RecursionType recursion, VersionSpec versionFrom,
            int maxCount, bool includeChanges, bool includeDownloadInfo) {

            var vcTypeRecursion = ConvertHelper.RecursionType(recursion);
            var vcVersionFrom = ConvertHelper.VersionSpec(versionFrom);

            // The service is fetched from the connected collection on every call.
            var server = GetService<VersionControlServer>();
            IEnumerable items = server.QueryHistory(path,
                /* version */ vcVersionFrom,
                /* deletionId */ 0,
                /* recursion */ vcTypeRecursion,
                /* user */ null,
                /* versionFrom*/ vcVersionFrom,
                /* versionTo */ Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest,
                /* maxCount */ maxCount,
                /* includeChanges */ includeChanges,
                /* slotMode */ true,
                /* generateDownloadUrls */ includeDownloadInfo,
                /* sortAscending */ true);

            var result = new List<ChangeSet>();
            // Each element is cast to Changeset, and FromChangeSet applies the download rule to
            // each change.
            foreach (Changeset csoriginal in items) {
                result.Add(ConvertHelper.FromChangeSet(csoriginal, includeDownloadInfo));
            }

            return result;
        }

        /// <summary>
        /// Each abstract argument is converted first, so an unmapped enum value throws before the
        /// server is contacted.
        /// </summary>
        public override Item[] GetItems(string path, SCMServer.VersionSpec version, SCMServer.RecursionType recursion, SCMServer.DeletedState deletedState, Item.ItemType itemType, bool includeDownloadInfo) {
            var vcVersion = ConvertHelper.VersionSpec(version);
            var vcRecursion = ConvertHelper.RecursionType(recursion);
            var vcDeletedState = ConvertHelper.DeletedState(deletedState);
            var vcItemType = ConvertHelper.ItemType(itemType);

            var server = GetService<VersionControlServer>();
            // deletedState and itemType filter the returned items. With includeDownloadInfo the
            // server also supplies download URLs, which the loop below uses.
            ItemSet itemSet = server.GetItems(path, vcVersion, vcRecursion, vcDeletedState, vcItemType, includeDownloadInfo);

            var result = new List<Item>();

            foreach (TFSItem item in itemSet.Items) {
                // Each item keeps its own type; content only where download URLs were asked for.
                result.Add(new Item(ConvertHelper.FromItemType(item.ItemType), item.ServerItem, includeDownloadInfo ? item.DownloadFile() : null));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Asks the server for its newest changeset number on each call; nothing is cached.
        /// </summary>
        public override int GetLatestChangesetId() {
            var server = GetService<VersionControlServer>();
            return server.GetLatestChangesetId();
        }

        /// <summary>
        /// Fails when Connect has not run, because Server is still null.
        /// </summary>
        public T GetService<T>() {
            return this.Server.GetService<T>();
        }

        /// <summary>
        /// Reports HORIZONTAL on every call.
        /// </summary>
        public override SCMServer.RepoOperationMode GetRepoMode() {
            return SCMServer.RepoOperationMode.HORIZONTAL;
        }

        /// <summary>
        /// Carries a date through the SCMServer.VersionSpec type. The base version number is set to
        /// -1 and never read, because ConvertHelper tests for this type before falling back to the
        /// changeset number.
        /// </summary>
        private class DateVersionSpec : SCMServer.VersionSpec {

            public DateTime dt { get; private set; }

            public DateVersionSpec(DateTime dt) : base(-1) {
                this.dt = dt;
            }
        }

        /// <summary>
        /// Converts between the SCMServer types and the client library types. Each switch covers
        /// only the listed values and throws NotImplementedException for any other.
        /// </summary>
        private static class ConvertHelper {
            
            public static Microsoft.TeamFoundation.VersionControl.Client.DeletedState DeletedState(SCMServer.DeletedState deletedState) {
                switch (deletedState) {
                    case SCMServer.DeletedState.Any:
                        return Microsoft.TeamFoundation.VersionControl.Client.DeletedState.Any;
                    case SCMServer.DeletedState.Deleted:
                        return Microsoft.TeamFoundation.VersionControl.Client.DeletedState.Deleted;
                    case SCMServer.DeletedState.NonDeleted:
                        return Microsoft.TeamFoundation.VersionControl.Client.DeletedState.NonDeleted;
                    default:
                        throw new NotImplementedException();
                }
            }

            public static ItemType ItemType(Item.ItemType itemType) {
                switch (itemType) {
                    case Item.ItemType.Any:
                        return Microsoft.TeamFoundation.VersionControl.Client.ItemType.Any;
                    case Item.ItemType.File:
                        return Microsoft.TeamFoundation.VersionControl.Client.ItemType.File;
                    case Item.ItemType.Folder:
                        return Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder;
                    default:
                        throw new NotImplementedException();
                }
            }

            public static Microsoft.TeamFoundation.VersionControl.Client.RecursionType RecursionType(SCMServer.RecursionType recursionType) {
                switch (recursionType) {
                    case SCMServer.RecursionType.Full:
                        return Microsoft.TeamFoundation.VersionControl.Client.RecursionType.Full;
                    case SCMServer.RecursionType.None:
                        return Microsoft.TeamFoundation.VersionControl.Client.RecursionType.None;
                    default:
                        throw new NotImplementedException();
                }
            }

            public static Microsoft.TeamFoundation.VersionControl.Client.VersionSpec VersionSpec(SCMServer.VersionSpec versionSpec) {

                // Latest is the client's own spec; any other is taken as a changeset number,
                // including a negative one.
                if (versionSpec == SCMServer.VersionSpec.Latest) {
                    return Microsoft.TeamFoundation.VersionControl.Client.VersionSpec.Latest;
                }
                else if (versionSpec is DateVersionSpec) {
                    var dateVersionSpec = versionSpec as DateVersionSpec;

                    DateTime dt = dateVersionSpec.dt;

                    return new Microsoft.TeamFoundation.VersionControl.Client.DateVersionSpec(dt);
                }
                else {
                    return new ChangesetVersionSpec(versionSpec.version);
                }
            }

            /// <summary>
            /// Content is downloaded only where download URLs were asked for, and only for files
            /// that the change does not delete.
            /// </summary>
            public static ChangeSet FromChangeSet(Changeset changeset, bool includeDownloadInfo) {
                // Changes keep the order of changeset.Changes. The result carries the changeset
                // ID, creation date, committer and comment.
                var changes = new List<ChangeSet.Change>();

                foreach (Change change in changeset.Changes) {
                    // Delete is tested as a flag, so a combined value such as a rename with delete
                    // also skips the download.
                    var download = includeDownloadInfo && change.Item.ItemType == Microsoft.TeamFoundation.VersionControl.Client.ItemType.File
                        && (change.ChangeType & Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Delete) == 0;
                    // Item content is null when no download is made.
                    var item = new Item(FromItemType(change.Item.ItemType), change.Item.ServerItem, download ? change.Item.DownloadFile() : null);

                    var scmChange = new ChangeSet.Change(
                        item,
                        FromChangeType(change.ChangeType)
                    );

                    changes.Add(scmChange);
                }

                return new ChangeSet(changeset.ChangesetId, changeset.CreationDate, changeset.Committer, changeset.Comment, changes);
            }

            public static Item.ItemType FromItemType(Microsoft.TeamFoundation.VersionControl.Client.ItemType itemType) {
                switch (itemType) {
                    case Microsoft.TeamFoundation.VersionControl.Client.ItemType.Any:
                        return Item.ItemType.Any; 
                    case Microsoft.TeamFoundation.VersionControl.Client.ItemType.File:
                        return Item.ItemType.File;
                    case Microsoft.TeamFoundation.VersionControl.Client.ItemType.Folder:
                        return Item.ItemType.Folder;
                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Undelete counts as an add; encoding, rename and merge count as edits. Combined flag
            /// values, such as an add with edit and encoding, take their strongest flag: delete,
            /// then undelete and add, then the edits.
            /// </summary>
            private static ChangeSet.ChangeType FromChangeType(ChangeType changeType) {
                switch (changeType) {
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Add:
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Undelete:
                        return ChangeSet.ChangeType.Add;
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Edit:
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Encoding:
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Rename:
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Merge:
                        return ChangeSet.ChangeType.Edit;
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.Delete:
                        return ChangeSet.ChangeType.Delete;
                    case Microsoft.TeamFoundation.VersionControl.Client.ChangeType.None:
                        return ChangeSet.ChangeType.None;
                    default:
                        // Combined values are resolved by testing the flags in strength order and
                        // mapping the first one present. Add with Edit and Encoding, for example,
                        // passes the Delete and Undelete tests, matches Add and recurses into the
                        // Add case. Each recursion receives a single listed flag, so it ends in
                        // one of the cases above.
                        foreach (var flag in new[] { ChangeType.Delete, ChangeType.Undelete, ChangeType.Add, ChangeType.Edit, ChangeType.Encoding, ChangeType.Rename, ChangeType.Merge }) {
                            if ((changeType & flag) != 0) return FromChangeType(flag);
                        }
                        // Reached only by a value that holds none of the listed flags, which has
                        // no mapping.
                        throw new NotImplementedException();
                }
            }
        }
    }
}

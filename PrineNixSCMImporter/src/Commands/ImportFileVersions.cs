/*
 * Records the change history of chosen files as version rows with author and comment. Execute
 * resolves file ids read from input to File rows, reports unknown ids, then runs the horizontal or
 * vertical import inside one transaction. Horizontal mode asks the server for each file's own
 * history; vertical mode pages through the whole repository's history and matches changes by exact
 * path. Both resume after the highest changeset already stored for a file, and InsertChangeset
 * writes the three linked rows.
 */
using System;

using PrineNix.SCMImporter.Models;
using SCMServer = PrineNix.SCMImporter.SCMServer;

using System.Collections.Generic;

using Microsoft.TeamFoundation.VersionControl.Client;

using PrineNix.SCMImporter.Models.Metrics;

namespace PrineNix.SCMImporter.Commands
{
    class ImportFileVersions : TfsCommand
    {
        /// <summary>
        /// Changesets per history query in vertical mode; a latest id of 250 gives 3 queries,
        /// starting at 0, 100 and 200.
        /// </summary>
        private static int COMMIT_CHUNK_SIZE = 100;

        public ImportFileVersions() : base()
        {
            IsCommand("versions", "Imports all version history of the specified files into the database.");

            RequiresAdditionalArgumentsViaInput();
        }

        protected override void Execute(string[] args, string[] ids)
        {
            // The progress total is the number of requested ids; vertical mode replaces it with
            // its own query count.
            InitProgress(ids.Length, 0);
            // All inserts of the run share this transaction, which is committed only after
            // ImportVersions returns.
            Database.BeginTransaction();

            var files = new List<Models.File>();
            foreach (var id in ids)
            {
                var file = Database.Find<Models.File>(id);
                if (file != null)
                {
                    files.Add(file);
                }
                else
                {
                   Console.WriteLine("File with id [{0}] does not exist in the database.", id);
                }
            }

            ImportVersions(files);

            Database.Commit();
        }

        protected void ImportVersions(List<Models.File> files)
        {
            if (Server.GetRepoMode().Equals(SCMServer.RepoOperationMode.HORIZONTAL))
            {
                ImportVersionsHorizontal(files);
            }
            else
            {
                ImportVersionsVertical(files);
            }
        }

        private void ImportVersionsHorizontal(List<Models.File> files)
        {
            foreach (var file in files)
            {
                ExitIfCancelled(false);
                // The query starts after the latest stored changeset, so no version is inserted
                // twice.
                var latestImportedChangelog = LatestImportedChangelog(file);
                // A file with no stored version starts at changeset 0, since
                // LatestImportedChangelog then returns -1; the count limit of Int32.MaxValue
                // fetches the rest of its history in one query.
                var changesets = Server.QueryFileHistory(file.Path, SCMServer.RecursionType.Full,
                    new SCMServer.VersionSpec(latestImportedChangelog + 1), Int32.MaxValue, true, false);
                foreach (var changeset in changesets)
                {
                    ExitIfCancelled(false);
                    InsertChangeset(file, changeset);
                }
                UpdateProgress(0);
            }
        }

        private void ImportVersionsVertical(List<Models.File> files)
        {
            int latestVersion = Server.GetLatestChangesetId();
            int queryRequests = (latestVersion / COMMIT_CHUNK_SIZE) + 1;

            InitProgress(queryRequests, 0);

            for (int startVersion = 0;
                startVersion <= latestVersion;
                startVersion += COMMIT_CHUNK_SIZE)
            {
                // Forces a collection before each chunk so the previous chunk's changesets are
                // released.
                GC.Collect();
                var changesets = Server.QueryFileHistory("", SCMServer.RecursionType.Full,
                        new SCMServer.VersionSpec(startVersion), COMMIT_CHUNK_SIZE, true, false);
                foreach (var file in files)
                {
                    ExitIfCancelled(false);
                    // Read again for every chunk, so versions inserted from earlier chunks in this
                    // same transaction move the cut-off forward.
                    var latestImportedChangelog = LatestImportedChangelog(file);
                    foreach (var changeset in changesets)
                    {
                        // Changesets up to the latest stored one are skipped.
                        if (changeset.ChangesetId <= latestImportedChangelog)
                        {
                            continue;
                        }
                        else
                        {
                            foreach (var change in changeset.Changes)
                            {
                                // HACK better do that server-side
                                if (change.Item != null && file.Path.Equals(change.Item.ServerItem))
                                {
                                    // At most one version is inserted per changeset and file, even
                                    // when several of its changes carry the file's path.
                                    InsertChangeset(file, changeset);
                                    break;
                                }
                            }
                        }
                    }
                }

                UpdateProgress(0);
            }
        }

        private void InsertChangeset(Models.File file, ChangeSet changeset)
        {
            // Author and comment rows share the id of their version, which is only set by the
            // insert.
            var version = new Models.Version
            {
                File = file.ID,
                Name = changeset.ChangesetId.ToString(),
                Time = changeset.CreationDate
            };

            // Name holds the changeset number as text, such as "1234", which
            // LatestImportedChangelog reads back as an integer.
            Database.Insert(version);
            Database.Insert(new Author { ID = version.ID, Name = changeset.Committer });
            Database.Insert(new Comment { ID = version.ID, Name = changeset.Comment });
        }

        protected int LatestImportedChangelog(Models.File file)
        {
            // Names are compared as integers, so "100" ranks above "99"; with no versions the
            // result is -1, since a GIT history starts at 0.
            var version = Database.Table<Models.Version>().Where(v => v.File == file.ID).Max("Name", "integer");
            // With -1 the vertical skip test drops no changeset, since every changeset id is above
            // it.
            return version ?? -1;
        }
    }
}

/*
 * Calls the importer's GitServer and its SQLite wrapper in-process instead of through the
 * executable. It checks how commits are numbered and queried in windows, how the file tree is read
 * at a date, and how tables are created, updated by a unique column, queried for a maximum and
 * deleted from.
 */
using System;
using System.IO;
using System.Linq;
using PrineNix.SCMImporter;
using SQLite;
using Xunit;
using Models = PrineNix.SCMImporter.Models;

namespace Tests
{
    public class ImporterRulesTests
    {
        [Fact]
        public void GitCommitsAreNumberedFromTheOldestAndQueriedInWindows()
        {
            var server = new GitServer();
            server.Connect(ImporterFixture.MakeGitRepository(), ImporterFixture.NewDirectory(), null, null);

            // The four commits of the fixture repository are numbered 0 to 3 from the oldest, so
            // the latest is 3.
            Assert.Equal(3, server.GetLatestChangesetId());
            // Starting at version 0 with at most 2 results gives changesets 0 and 1.
            var first = server.QueryFileHistory("", SCMServer.RecursionType.Full, new SCMServer.VersionSpec(0), 2, true, false).ToList();
            Assert.Equal(new[] { 0, 1 }, first.Select(c => c.ChangesetId));
            // The first commit adds every copied sample file plus notes.txt, six changes in all.
            Assert.Equal(6, first[0].Changes.Count);
            // The second commit edits only Program.cs, which gives a single Edit change.
            Assert.Equal("/Demo/App/Program.cs", first[1].Changes.Single().Item.ServerItem);
            Assert.Equal(ChangeSet.ChangeType.Edit, first[1].Changes.Single().ChangeType);

            var last = server.QueryFileHistory("", SCMServer.RecursionType.Full, new SCMServer.VersionSpec(2), 100, true, false).ToList();
            // A window starting at 2 ends at the newest commit even though the limit is 100.
            Assert.Equal(new[] { 2, 3 }, last.Select(c => c.ChangesetId));
            // Commit 3 only removes notes.txt.
            Assert.Equal(ChangeSet.ChangeType.Delete, last[1].Changes.Single().ChangeType);

            // The first commit after 2013-04-25 is number 2; the tree then is that of number 1.
            var version = server.GetFirstVersionAfter(new DateTime(2013, 4, 25));
            Assert.Equal(2, version.version);
            var items = server.GetItems("", version, SCMServer.RecursionType.Full, SCMServer.DeletedState.NonDeleted, Item.ItemType.File, false).Select(i => i.ServerItem).ToList();
            Assert.Contains("/Demo/notes.txt", items);
            Assert.DoesNotContain("/Demo/Lib/Shouter.cs", items);
        }

        [Fact]
        public void SqliteCreatesTablesOnceAndUpdatesByUniqueColumn()
        {
            using (var db = new SQLiteConnection(Path.Combine(ImporterFixture.NewDirectory(), "t.db"), DateTimeStorage.Unix))
            {
                // CreateTable gives true when it makes the table and false when the table already
                // exists.
                Assert.True(db.CreateTable<Models.File>());
                Assert.False(db.CreateTable<Models.File>());
                // Find on a key with no row gives null.
                Assert.Null(db.Find<Models.File>(1));

                var time = new DateTime(2013, 4, 26, 18, 13, 20, DateTimeKind.Utc);
                var file = new Models.File { Path = "/a.cs", Type = Models.File.Types.Valid, Time = time };
                db.Insert(file);
                db.Insert(new Models.File { Path = "/b.cs" });
                // Insert fills in the auto-incremented ID, starting at 1.
                Assert.Equal(1, file.ID);

                var again = new Models.File { Path = "/a.cs", Type = Models.File.Types.Obsolete, Time = time };
                // InsertOrUpdate matches the existing row by its unique Path, so it updates row 1
                // instead of adding a third row.
                db.InsertOrUpdate(again);
                Assert.Equal(1, again.ID);
                Assert.Equal(2, db.Table<Models.File>().Count());
                // A string key finds the same row as the integer 1.
                Assert.Equal(Models.File.Types.Obsolete, db.Find<Models.File>("1").Type);
                // Unix date storage keeps seconds since 1970-01-01 UTC: 2013-04-26 18:13:20 UTC is
                // stored as 1367000000.
                Assert.Equal(1367000000, db.Scalar("SELECT Time FROM Files WHERE ID = 1"));
                Assert.Equal(time, db.Find<Models.File>(1).Time);

                Assert.True(db.CreateTable<Models.Version>());
                var versions = db.Table<Models.Version>().Where(v => v.File == 1);
                // Max over no rows gives null.
                Assert.Null(versions.Max("Name", "integer"));
                db.Insert(new Models.Version { File = 1, Name = "9" });
                db.Insert(new Models.Version { File = 1, Name = "10" });
                db.Insert(new Models.Version { File = 2, Name = "11" });
                // Casting to integer makes "10" beat "9", which text order would reverse. The "11"
                // row belongs to file 2 and is filtered out.
                Assert.Equal(10, versions.Max("Name", "integer"));
                // Delete returns the number of rows removed.
                Assert.Equal(1, versions.Where(v => v.Name == "9").Delete());
                Assert.Equal(new[] { "10" }, versions.Select(v => v.Name));
            }
        }
    }
}

/*
 * Runs the built importer executable end to end, through ImporterFixture. It is run against a
 * generated git repository or the sample TFS collection, and the tests check exit codes, console
 * output and the rows left in history.db. Most tests first run "files" to fill the Files table.
 * They then feed file IDs on standard input to "versions", "contents" and "metrics", or run
 * "dependencies" and "work-items" over the whole history, so that each command builds on the rows
 * of the one before.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using PrineNix.SCMImporter.Models.Deps;
using PrineNix.SCMImporter.Models.Metrics;
using Xunit;
using static Tests.ImporterFixture;
using File = System.IO.File;
using Models = PrineNix.SCMImporter.Models;

namespace Tests
{
    public class ImporterTests
    {
        /// <summary>
        /// Builds the command line in the order the importer is run with: the command, then the
        /// server options, then "-d" with the output folder, then any extra arguments.
        /// </summary>
        static string[] Args(string command, string[] server, string dir, params string[] rest)
        {
            return new[] { command }.Concat(server).Concat(new[] { "-d", dir }).Concat(rest).ToArray();
        }

        static string RepositoryPath(string type, string path)
        {
            // TFS server paths start with "$", while git paths start at "/".
            return (type == "TFS" ? "$" : "") + path;
        }

        [Fact]
        public void CommandListAndOptionErrorsRunNothing()
        {
            string output;
            // With no command the run fails and prints the list of commands.
            Assert.NotEqual(0, Run(out output, ""));
            Assert.Contains("dependencies", output);
            Assert.Contains("work-items", output);
            Assert.NotEqual(0, Run(out output, "", "nope"));
            Assert.Contains("versions", output);

            var dir = NewDirectory();
            // Without -U the command is rejected as a missing option.
            Assert.NotEqual(0, Run(out output, "", "files", "-t", "GIT", "-d", dir));
            Assert.Contains("Missing option", output);
            Assert.NotEqual(0, Run(out output, "", "versions", "-U", "x", "--bogus", "-d", dir));
            Assert.Contains("--bogus", output);
            Assert.NotEqual(0, Run(out output, "", "versions", "-U", "x", "extra", "-d", dir));
            // Option errors stop the run before history.db is created.
            Assert.False(File.Exists(Path.Combine(dir, "history.db")));
        }

        [Fact]
        public void ConnectionFailuresGiveTheirExitCodes()
        {
            string output;
            var dir = NewDirectory();
            // An unreachable server gives exit code 3, and rejected credentials give 4.
            Assert.Equal(3, Run(out output, "", "files", "-U", "not-a-server", "-t", "TFS", "-d", dir));
            Assert.Contains("could not be found as a TFS instance", output);
            Assert.Equal(4, Run(out output, "", Args("files", Server("TFS"), dir, "-u", "alice", "-p", "wrong")));
            // The same user with a domain prefix and the right password is accepted.
            Run("", Args("files", Server("TFS"), dir, "-u", "CORP\\alice", "-p", "secret"));
            // Without -t the repository type is unknown, which also gives 3.
            Assert.Equal(3, Run(out output, "", "files", "-U", "x", "-d", dir));
            Assert.Contains("Unknown repo type", output);
        }

        [Theory, InlineData("GIT"), InlineData("TFS")]
        public void FilesStoresTheTreeNowAndAtSnapshots(string type)
        {
            var dir = NewDirectory();
            var start = DateTime.UtcNow.AddSeconds(-1);
            // The arguments after --progress are snapshot timestamps. 1367000000 is valid, "abc"
            // is reported and skipped, and 1000000000 falls before the first commit.
            var output = Run("", Args("files", Server(type), dir, "--progress", "1367000000", "abc", "1000000000"));

            Assert.Contains("Skipped invalid snapshot timestamp: abc.", output);
            Assert.Contains("##0#7", output);
            // "#0" must also appear as a whole line of output.
            Assert.Contains("#0", output.Split('\n').Select(l => l.Trim()));
            using (var db = Open(dir))
            {
                var files = db.Table<Models.File>().ToDictionary(f => f.Path);
                // Seven paths are stored, which includes files that were deleted later.
                Assert.Equal(7, files.Count);
                var notes = files[RepositoryPath(type, "/Demo/notes.txt")];
                // notes.txt no longer exists at the newest version, so it is marked Obsolete. Its
                // Time is the 1367000000 snapshot, which is 2013-04-26 18:13:20 UTC, when it still
                // existed.
                Assert.Equal(Models.File.Types.Obsolete, notes.Type);
                Assert.Equal(new DateTime(2013, 4, 26, 18, 13, 20, DateTimeKind.Utc), notes.Time);
                var program = files[RepositoryPath(type, "/Demo/App/Program.cs")];
                Assert.Equal(Models.File.Types.Valid, program.Type);
                // Files present now are timestamped with the time of this run.
                Assert.True(program.Time >= start);
            }
            // Each run appends one line to timeLogs.txt starting with its command name, so one run
            // leaves one line.
            Assert.StartsWith("files ", File.ReadAllLines(Path.Combine(dir, "timeLogs.txt")).Single());
        }

        [Theory, InlineData("GIT"), InlineData("TFS")]
        public void VersionsStoresEachChangesetOfAFileWithAuthorAndComment(string type)
        {
            var dir = NewDirectory();
            var server = Server(type);
            Run("", Args("files", server, dir));
            var id = FileId(dir, RepositoryPath(type, "/Demo/App/Program.cs"));

            // IDs are read one per line. The unknown ID 999 is reported, and the run still
            // succeeds.
            var output = Run(id + "\n999\n.\n" + id + "\n", Args("versions", server, dir));

            Assert.Contains("File with id [999] does not exist in the database.", output);
            // A second run for the same file adds no duplicate rows, as the two versions below
            // show.
            Run(id + "\n", Args("versions", server, dir));
            using (var db = Open(dir))
            {
                var versions = db.Table<Models.Version>().Where(v => v.File == id).ToList();
                // Git versions are named by commit number from 0, while TFS versions are named by
                // changeset number.
                Assert.Equal(type == "GIT" ? new[] { "0", "1" } : new[] { "1", "2" }, versions.Select(v => v.Name));
                Assert.Equal(new DateTime(2013, 4, 20), versions[0].Time.Date);
                // Author and Comment rows share the ID of their Version row.
                var authors = versions.Select(v => db.Find<Author>(v.ID).Name).ToArray();
                var comments = versions.Select(v => db.Find<Comment>(v.ID).Name.Trim()).ToArray();
                Assert.Equal(type == "GIT" ? new[] { "alice <alice@example.org>", "alice <alice@example.org>" } : new[] { "alice", "bob" }, authors);
                Assert.Equal(type == "GIT" ? "Edit main" : "Greet twice instead of shouting", comments[1]);
            }
        }

        [Theory, InlineData("GIT"), InlineData("TFS")]
        public void ContentsArchivesEachVersionOnce(string type)
        {
            var dir = NewDirectory();
            var server = Server(type);
            Run("", Args("files", server, dir));
            var id = FileId(dir, RepositoryPath(type, "/Demo/App/Program.cs"));

            Run(id + "\n", Args("contents", server, dir));
            // A second contents run must not add entries, so exactly two remain.
            Run(id + "\n", Args("contents", server, dir));

            // Each file gets one zip under extra/files, named by its Files ID, with one entry per
            // version name.
            using (var zip = ZipFile.Read(Path.Combine(dir, "extra", "files", id + ".zip")))
            {
                var names = type == "GIT" ? new[] { "0", "1" } : new[] { "1", "2" };
                Assert.Equal(names, zip.EntryFileNames.OrderBy(n => n));
                var edited = new MemoryStream();
                zip[names[1]].Extract(edited);
                // The newer version holds the edit with Trim().
                Assert.Contains("Trim()", System.Text.Encoding.UTF8.GetString(edited.ToArray()));
            }
        }

        [Theory, InlineData("GIT"), InlineData("TFS")]
        public void MetricsMeasuresEachArchivedVersion(string type)
        {
            var dir = NewDirectory();
            var server = Server(type);
            Run("", Args("files", server, dir));
            var program = FileId(dir, RepositoryPath(type, "/Demo/App/Program.cs"));
            var greeter = FileId(dir, RepositoryPath(type, "/Demo/Lib/Greeter.cs"));
            Run(program + "\n" + greeter + "\n", Args("versions", server, dir));
            Run(program + "\n", Args("contents", server, dir));

            // Metrics works from stored rows and archives only, so the server option is a
            // placeholder. Greeter.cs has versions but no archive, so it is reported.
            var output = Run(program + "\n" + greeter + "\n", "metrics", "-U", "x", "-d", dir);

            Assert.Contains("No file contents downloaded for " + RepositoryPath(type, "/Demo/Lib/Greeter.cs"), output);
            using (var db = Open(dir))
            {
                var files = db.Query<Models.Size.File>("SELECT * FROM M_SS2007010201");
                // One row is stored for each archived version of Program.cs, and each row counts
                // one method.
                Assert.Equal(2, files.Count);
                Assert.All(files, f => Assert.Equal(1, f.MTD));
                var main = db.Query<Models.Size.Method>("SELECT * FROM D_SS2007010201_2 WHERE Module = ? ORDER BY ID", "App.Program");
                // The two rows are the two versions of Main, in ID order.
                Assert.Equal(new[] { "Main(string[])", "Main(string[])" }, main.Select(m => m.Prototype));
                // In git the edit replaces WriteLine(loud.Prefix.Length) with a call that adds
                // Greet and Trim, so INV grows by 2. In TFS the collection's edit adds 1.
                Assert.Equal(main[0].INV + (type == "GIT" ? 2 : 1), main[1].INV);
                Assert.NotEmpty(db.Query<Models.Size.Class>("SELECT * FROM D_SS2007010201_1 WHERE Module = ?", "App.Program"));
            }
        }

        [Theory, InlineData("GIT"), InlineData("TFS")]
        public void DependenciesStoresSolutionsMembersRelationsAndMetrics(string type)
        {
            var dir = NewDirectory();
            var server = Server(type);
            Run("", Args("files", server, dir));
            // Versions are stored for file IDs 1 to 7, which covers every stored file.
            Run(string.Join("\n", Enumerable.Range(1, 7)), Args("versions", server, dir));

            Run("", Args("dependencies", server, dir));

            using (var db = Open(dir))
            {
                // Git keeps the sample's Sample.sln, while the TFS collection names its solution
                // Demo.sln.
                Assert.Equal(RepositoryPath(type, type == "GIT" ? "/Demo/Sample.sln" : "/Demo/Demo.sln"), db.Table<Solution>().Single().Path);
                Assert.Equal(2, db.Table<Project>().Count());
                var files = db.Table<Models.Deps.File>().ToList();
                Assert.Equal(3, files.Count);
                // Each analyzed source file is bound to the Files row with the same path.
                Assert.All(files, f => Assert.Equal(FileId(dir, f.Path), f.TFSFile));

                var members = db.Table<Member>().ToList();
                Assert.Contains(members, m => m.FullName == "Lib.Greeter" && m.Type == Member.Types.Class);
                Assert.Contains(members, m => m.FullName == "Lib.Greeter.Prefix" && m.Type == Member.Types.Property);
                Assert.Contains(members, m => m.FullName == "Lib.Greeter..ctor(System.String)" && m.Type == Member.Types.Constructor);

                var relations = db.Table<Relation>().ToList();
                Assert.Equal("Call Construct Access Inherits Implements IsA", string.Join(" ", relations.Select(r => r.Type).Distinct().OrderBy(t => t)));
                // A member that is no longer called remains as an external member, with File null,
                // in solution 1. In git this is WriteLine(Int32), which was used for
                // Prefix.Length.
                var removed = members.Single(m => m.FullName == (type == "GIT" ? "System.Console.WriteLine(System.Int32)" : "System.String.ToUpper()") && m.Solution == 1 && m.File == null);
                // Dropping the call closes the relation with a row of Count 0 and Delta -1 at the
                // revision that dropped it.
                var closing = relations.Where(r => r.Callee == removed.ID && r.Count == 0).Single();
                Assert.Equal(type == "GIT" ? 1 : 2, closing.Revision);
                Assert.Equal(-1, closing.Delta);

                // State records the last changeset analyzed: 3 for git, and 4 in the collection.
                Assert.Equal(type == "GIT" ? 3 : 4, db.Table<State>().Single().Changelog);
                Assert.NotEmpty(db.Table<ClassMetric>());
                Assert.NotEmpty(db.Table<MethodMetric>());
                Assert.NotEmpty(db.Table<VersionedClass>());
                Assert.NotEmpty(db.Table<VersionedMethod>());
            }

            // On a second run the state is registered once in Metrics, and relation IDs stay
            // contiguous from 1 up to the row count.
            Run("", Args("dependencies", server, dir));
            using (var db = Open(dir))
            {
                Assert.Equal(1, db.Scalar("SELECT COUNT(*) FROM Metrics WHERE ID = 'M_TFS_Deps_State'"));
                Assert.Equal(db.Table<Relation>().Count(), db.Scalar("SELECT MAX(ID) FROM D_TFS_Deps_Relations"));
            }
        }

        [Fact]
        public void VersionsAndContentsTakeARepositoryOfOneCommit()
        {
            var dir = NewDirectory();
            var repository = NewDirectory();
            // A repository of one commit has only version 0, which both versions and contents must
            // handle.
            CommitFile(repository, "a.cs", "class A { }", new DateTime(2013, 4, 20));
            var server = new[] { "-U", repository, "-t", "GIT" };
            Run("", Args("files", server, dir));
            var id = FileId(dir, "/a.cs");

            Run(id + "\n", Args("versions", server, dir));
            Run(id + "\n", Args("contents", server, dir));

            using (var db = Open(dir))
            {
                Assert.Equal("0", db.Table<Models.Version>().Single().Name);
            }
            using (var zip = ZipFile.Read(Path.Combine(dir, "extra", "files", id + ".zip")))
            {
                Assert.Equal("0", zip.EntryFileNames.Single());
            }
        }

        [Fact]
        public void DependenciesTakesSparseChangesetsWithCombinedChangeTypes()
        {
            var dir = NewDirectory();
            // The collection is rewritten so that changeset 3 becomes 300 and the Add of
            // Shouter.cs carries combined flags, "Add, Edit, Encoding".
            var server = TfsServer("<changeset id=\"3\"", "<changeset id=\"300\"",
                "type=\"Add\" path=\"$/Demo/Lib/Shouter.cs\"", "type=\"Add, Edit, Encoding\" path=\"$/Demo/Lib/Shouter.cs\"");

            var output = Run("", Args("dependencies", server, dir));

            // The solution is analyzed once at changeset 300, which shows the importer follows the
            // numbers that exist and not a dense range.
            Assert.Single(output.Split('\n'), l => l.StartsWith("Analyzing solution 300:"));
            using (var db = Open(dir))
            {
                Assert.Equal(300, db.Table<State>().Single().Changelog);
                Assert.Contains(db.Table<Member>(), m => m.FullName == "Lib.Shouter");
            }
        }

        [Fact]
        public void DependenciesRecordsARelationAgainWhenItComesBack()
        {
            var dir = NewDirectory();
            var server = Server("GIT");
            var greeter = Path.Combine(server[1], "Demo", "Lib", "Greeter.cs");
            var source = File.ReadAllText(greeter);
            // Commits 4 and 5 first drop IGreeter from Greeter and then restore it.
            CommitFile(server[1], greeter, source.Replace("class Greeter : IGreeter", "class Greeter"), new DateTime(2013, 5, 3));
            CommitFile(server[1], greeter, source, new DateTime(2013, 5, 4));

            Run("", Args("dependencies", server, dir));

            using (var db = Open(dir))
            {
                var implements = db.Table<Relation>().ToList().Where(r => r.Type == Relation.Types.Implements).ToList();
                // Restoring the interface adds a new row of Count 1 at revision 5, instead of
                // reopening the first one.
                Assert.Equal(new[] { 1, 0, 1 }, implements.Select(r => r.Count));
                Assert.Equal(new[] { 0, 4, 5 }, implements.Select(r => r.Revision));
            }
        }

        [Fact]
        public void DependenciesResumesFromItsStateAfterNewCommits()
        {
            var dir = NewDirectory();
            var server = Server("GIT");
            Run("", Args("files", server, dir));
            Run(string.Join("\n", Enumerable.Range(1, 7)), Args("versions", server, dir));
            var greeter = FileId(dir, "/Demo/Lib/Greeter.cs");
            using (var db = Open(dir))
            {
                // Shouter.cs, analyzed right after Greeter.cs, then has no Files row to bind to.
                db.Execute("DELETE FROM Files WHERE Path = ?", "/Demo/Lib/Shouter.cs");
            }
            // With -e 2, analysis stops at changeset 2, and the state records 2.
            Run("", Args("dependencies", server, dir, "-e", "2"));
            using (var db = Open(dir))
            {
                Assert.Equal(new[] { 0, 2 }, db.Query<ClassMetric>("SELECT DISTINCT Version FROM D_TFS_Deps_ClassMetrics ORDER BY Version").Select(m => m.Version));
                Assert.Equal(2, db.Table<State>().Single().Changelog);
            }

            using (var repo = new LibGit2Sharp.Repository(server[1]))
            {
                var source = Path.Combine(server[1], "Demo", "Lib", "Greeter.cs");
                // A new commit, number 4, edits Greeter.cs after the first run.
                File.WriteAllText(source, File.ReadAllText(source).Replace("return Greet(name, 1);", "return Greet(name.Trim(), 1);"));
                LibGit2Sharp.Commands.Stage(repo, "*");
                var signature = new LibGit2Sharp.Signature("bob", "bob@example.org", DateTimeOffset.UtcNow);
                repo.Commit("Trim", signature, signature, new LibGit2Sharp.CommitOptions());
            }
            var before = 0;
            using (var db = Open(dir))
            {
                before = db.Table<Relation>().Count();
            }

            // Version 4 of Greeter.cs must be stored before dependencies can bind classes to it.
            Run(greeter + "\n", Args("versions", server, dir));
            Run("", Args("dependencies", server, dir));

            using (var db = Open(dir))
            {
                Assert.Equal(4, db.Table<State>().Single().Changelog);
                var version = db.Table<Models.Version>().Where(v => v.File == greeter).Where(v => v.Name == "4").Single();
                // Two classes are stored for the new Greeter.cs version.
                Assert.Equal(2, db.Table<VersionedClass>().Where(c => c.ID == version.ID).Count());
                var added = db.Query<Relation>("SELECT * FROM D_TFS_Deps_Relations WHERE ID > ?", before);
                Assert.Contains(added, r => r.Revision == 4 && r.Delta == 1);
                // The resumed run adds relations only from the saved state onward, so none are
                // older than revision 2.
                Assert.DoesNotContain(added, r => r.Revision < 2);
            }
        }

        [Fact]
        public void WorkItemsStoresLinkedWorkItemsForTfsOnly()
        {
            var dir = NewDirectory();
            Run("", Args("work-items", Server("TFS"), dir));
            // A second run adds no duplicate work item.
            Run("", Args("work-items", Server("TFS"), dir));

            using (var db = Open(dir))
            {
                var item = db.Table<WorkItem>().Single();
                Assert.Equal(101, item.ID);
                Assert.Equal("Task", item.Type);
                Assert.Equal("alice", item.Author);
                // Work item 101 is linked to the versions of changesets 1 and 3.
                Assert.Equal(new[] { 1, 3 }, db.Table<VersionToWorkItem>().Where(l => l.WorkItem == 101).Select(l => l.Version).OrderBy(v => v));
            }

            string output;
            // Work items need a TFS server. With a git repository the run fails with a message.
            Assert.NotEqual(0, Run(out output, "", Args("work-items", Server("GIT"), NewDirectory())));
            Assert.Contains("This metric is only supported for TFS repositories", output);
        }
    }
}

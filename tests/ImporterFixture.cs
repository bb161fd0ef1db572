using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LibGit2Sharp;
using SQLite;

namespace Tests
{
    /// <summary>
    /// Runs the importer as a user does (mono, MONO_IOMAP=all) on a git repository made here or on
    /// the sample TFS collection, each run in a fresh working directory.
    /// </summary>
    public static class ImporterFixture
    {
        public const string Collection = "../../../../stubs/TeamFoundation/collection.xml";
        const string Sample = "../../../../CSharpDeps/sample";

        public static string NewDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// Four commits: the sample solution with notes.txt, an edit of Main that adds one call and
        /// drops another, a new class file listed in its .csproj, and the removal of notes.txt.
        /// </summary>
        public static string MakeGitRepository()
        {
            var dir = NewDirectory();
            Repository.Init(dir);
            using (var repo = new Repository(dir))
            {
                var demo = Path.Combine(dir, "Demo");
                foreach (var file in Directory.GetFiles(Sample, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(demo, file.Substring(Sample.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                File.WriteAllText(Path.Combine(demo, "notes.txt"), "notes");
                Commit(repo, "Add demo", new DateTime(2013, 4, 20));

                var program = Path.Combine(demo, "App", "Program.cs");
                File.WriteAllText(program, File.ReadAllText(program).Replace("Console.WriteLine(loud.Prefix.Length);", "Console.WriteLine(loud.Greet(loud.Prefix.Trim()));"));
                Commit(repo, "Edit main", new DateTime(2013, 4, 22));

                File.WriteAllText(Path.Combine(demo, "Lib", "Shouter.cs"), "namespace Lib\n{\n    public class Shouter : Greeter\n    {\n        public Shouter() : base(\"HEY\") { }\n    }\n}\n");
                var project = Path.Combine(demo, "Lib", "Lib.csproj");
                File.WriteAllText(project, File.ReadAllText(project).Replace("<Compile Include=\"Greeter.cs\" />", "<Compile Include=\"Greeter.cs\" />\n    <Compile Include=\"Shouter.cs\" />"));
                Commit(repo, "Add shouter", new DateTime(2013, 4, 28));

                File.Delete(Path.Combine(demo, "notes.txt"));
                Commit(repo, "Drop notes", new DateTime(2013, 5, 2));
            }
            return dir;
        }

        /// <summary>
        /// Writes a file of the git repository in dir, made there if there is none, and commits it.
        /// </summary>
        public static void CommitFile(string dir, string file, string text, DateTime date)
        {
            if (!Repository.IsValid(dir))
            {
                Repository.Init(dir);
            }
            using (var repo = new Repository(dir))
            {
                File.WriteAllText(Path.Combine(dir, file), text);
                Commit(repo, "Write " + file, date);
            }
        }

        static void Commit(Repository repo, string message, DateTime date)
        {
            Commands.Stage(repo, "*");
            var signature = new Signature("alice", "alice@example.org", new DateTimeOffset(date, TimeSpan.Zero));
            repo.Commit(message, signature, signature);
        }

        /// <summary>
        /// "-t GIT" on a new repository, or "-t TFS" on the sample collection.
        /// </summary>
        public static string[] Server(string type)
        {
            return type == "GIT"
                ? new[] { "-U", MakeGitRepository(), "-t", "GIT" }
                : new[] { "-U", new Uri(Path.GetFullPath(Collection)).AbsoluteUri, "-t", "TFS" };
        }

        /// <summary>
        /// "-t TFS" on a copy of the sample collection, each even argument replaced by the next.
        /// </summary>
        public static string[] TfsServer(params string[] replacements)
        {
            var text = File.ReadAllText(Collection);
            for (var i = 0; i < replacements.Length; i += 2)
            {
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            var collection = Path.Combine(NewDirectory(), "collection.xml");
            File.WriteAllText(collection, text);
            return new[] { "-U", new Uri(collection).AbsoluteUri, "-t", "TFS" };
        }

        public static int Run(out string output, string input, params string[] arguments)
        {
            var start = new ProcessStartInfo("mono", "PrineNixSCMImporter.exe \"" + string.Join("\" \"", arguments) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static string Run(string input, params string[] arguments)
        {
            string output;
            var code = Run(out output, input, arguments);
            if (code != 0)
            {
                throw new Exception("exit code " + code + ":\n" + output);
            }
            return output;
        }

        public static SQLiteConnection Open(string dir)
        {
            return new SQLiteConnection(Path.Combine(dir, "history.db"), DateTimeStorage.Unix);
        }

        /// <summary>
        /// The ID of the Files row of a path such as "/Demo/App/Program.cs" (GIT) or
        /// "$/Demo/App/Program.cs" (TFS).
        /// </summary>
        public static int FileId(string dir, string path)
        {
            using (var db = Open(dir))
            {
                return db.Table<PrineNix.SCMImporter.Models.File>().Where(f => f.Path == path).Single().ID;
            }
        }
    }
}

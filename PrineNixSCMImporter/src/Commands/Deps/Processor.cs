/*
 * Walks a parsed solution tree one level at a time: solution, projects, files, namespaces,
 * classes, then methods. Each virtual Process overload by default calls the next deeper overload
 * for every child, so a subclass overrides only the levels it needs. The processor carries a
 * shared context: the database connection, the SCM server, the changeset, and the current
 * Solution, Project and File model records. Init must run before any Process call, because path
 * mapping uses Server and subclasses read the current records. PreProcess and PostProcess are
 * empty hooks that run around a whole processing run.
 */
using CSharpDeps.Scopes;
using System;
using System.Text.RegularExpressions;

namespace PrineNix.SCMImporter.Commands.Deps
{
    abstract class Processor
    {
        public SQLite.SQLiteConnection Database { get; private set; }
        public SCMServer Server { get; private set; }
        public ChangeSet Changeset { get; private set; }

        protected Models.Deps.Solution Solution;
        protected Models.Deps.Project Project;
        protected Models.Deps.File File;

        /// <summary>
        /// Copies this processor's context into the processor passed in and returns that processor.
        /// The argument is the one that receives the context, so "Init(child).Process(...)" runs
        /// the child with the caller's current solution, project and file.
        /// </summary>
        public Processor Init(Processor processor)
        {
            return processor.Init(Database, Server, Changeset, Solution, Project, File);
        }

        public Processor Init(SQLite.SQLiteConnection database, SCMServer Server, ChangeSet changeset, Models.Deps.Solution solution = null, Models.Deps.Project project = null, Models.Deps.File file = null)
        {
            Database = database;
            this.Server = Server;
            Changeset = changeset;
            Solution = solution;
            Project = project;
            File = file;

            return this;
        }

        protected string RepositoryPathFromLocalPath(string path)
        {
            // Maps a working-copy path to a repository path as the server writes it. For example,
            // "C:\w\extra\deps\App\a.cs" becomes "$/App/a.cs" for TFS and "/App/a.cs" for GIT. The
            // greedy ".*" anchors on the last "/extra/deps/".
            return Server.PreparePath(Regex.Replace(path.Replace("\\", "/"), ".*/extra/deps/", "/", RegexOptions.Compiled));
        }

        /// <summary>
        /// Runs the action and writes any exception to the console instead of rethrowing it, so the
        /// caller continues with whatever state the action left.
        /// </summary>
        protected void Try(Action action)
        {
            try {
                action();
            } catch (Exception e) {
                Console.WriteLine(e);
            }
        }

        virtual public void PreProcess()
        {
        }

        virtual public void PostProcess()
        {
        }

        /// <summary>
        /// Default traversal hands each project of the solution to the next overload.
        /// </summary>
        virtual public void Process(Solution solution)
        {
            foreach (var project in solution.Projects) {
                Process(solution, project);
            }
        }

        virtual public void Process(Solution solution, Project project)
        {
            foreach (var file in project.Files) {
                Process(solution, project, file);
            }
        }

        /// <summary>
        /// The file-level overload passes only the file and namespace down, so lower levels no
        /// longer see the parsed solution or project.
        /// </summary>
        virtual public void Process(Solution solution, Project project, File file)
        {
            foreach (var ns in file.Namespaces.Values) {
                Process(file, ns);
            }
        }

        virtual public void Process(File file, Namespace ns)
        {
            foreach (var klass in ns.Classes.Values) {
                Process(file, ns, klass);
            }
        }

        virtual public void Process(File file, Namespace ns, Class klass)
        {
            foreach (var method in klass.Methods) {
                Process(file, ns, klass, method);
            }
        }

        /// <summary>
        /// Leaf of the traversal; it does nothing unless a subclass overrides it.
        /// </summary>
        virtual public void Process(File file, Namespace ns, Class klass, Method method)
        {
        }
    }
}

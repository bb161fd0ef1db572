/*
 * Drives a dependency run by finding or creating a database record for each solution, project and
 * file. Records are matched by their repository path. Each file is then handed to a relations
 * processor and a metrics processor, after this processor's context has been copied into them.
 * PreProcess creates both child processors and PostProcess forwards to them, so PreProcess has to
 * run first. Traversal stops at the file level here; namespaces, classes and methods are walked by
 * the child processors.
 */
using CSharpDeps.Scopes;
using PrineNix.SCMImporter.Models.Deps;
using System.IO;
using System.Linq;
using File = PrineNix.SCMImporter.Models.File;

namespace PrineNix.SCMImporter.Commands.Deps
{
    class SolutionsProcessor : Processor
    {
        protected RelationsProcessor RelationsProcessor;
        protected MetricsProcessor MetricsProcessor;

        public override void PreProcess()
        {
            // At this point Solution, Project and File are still unset, so the children receive
            // only the database, server and changeset.
            Init(RelationsProcessor = new RelationsProcessor()).PreProcess();
            Init(MetricsProcessor = new MetricsProcessor()).PreProcess();
        }

        public override void PostProcess()
        {
            RelationsProcessor.PostProcess();
            MetricsProcessor.PostProcess();
        }

        public override void Process(CSharpDeps.Scopes.Solution solution)
        {
            var path = RepositoryPathFromLocalPath(solution.Path);
            Solution = Database.Table<Models.Deps.Solution>().Where(s => s.Path == path).FirstOrDefault();

            if (Solution == null) {
                Solution = new Models.Deps.Solution() {
                    Path = path
                };

                Database.Insert(Solution);
            }

            // Selects the relation state for this solution before its projects are walked.
            RelationsProcessor.PrepareForSolution(Solution);

            base.Process(solution);
        }

        public override void Process(CSharpDeps.Scopes.Solution solution, CSharpDeps.Scopes.Project project)
        {
            var path = RepositoryPathFromLocalPath(project.Path);
            // Projects are matched within the current solution, so the same path in two solutions
            // gives two separate project rows.
            Project = Database.Table<Models.Deps.Project>().Where(s => s.Solution == Solution.ID).Where(s => s.Path == path).FirstOrDefault();

            if (Project == null) {
                Project = new Models.Deps.Project() {
                    Solution = Solution.ID,
                    Path = path
                };

                Database.Insert(Project);
            }

            // Clears touched flags for the project's relations before its files are processed.
            RelationsProcessor.PrepareForProject(Project);
            base.Process(solution, project);
        }

        public override void Process(CSharpDeps.Scopes.Solution solution, CSharpDeps.Scopes.Project project, CSharpDeps.Scopes.File file)
        {
            var path = RepositoryPathFromLocalPath(file.Path);

            File = Database.Table<Models.Deps.File>().Where(f => f.Project == Project.ID).Where(f => f.Path == path).FirstOrDefault();
            if (File == null) {
                // A new file record is linked to the SCM file row with the same path, or gets a
                // null TFSFile link if there is none.
                var tfsFile = Database.Table<File>().Where(f => f.Path == path).FirstOrDefault();

                File = new Models.Deps.File() {
                    TFSFile = tfsFile?.ID,
                    Solution = Solution.ID,
                    Project = Project.ID,
                    Path = path
                };

                Database.Insert(File);
            }

            ProcessDependencies(solution, project, file);
        }

        protected void ProcessDependencies(CSharpDeps.Scopes.Solution solution, CSharpDeps.Scopes.Project project, CSharpDeps.Scopes.File file)
        {
            // Context is copied again for every file, because Solution, Project and File change as
            // the walk proceeds.
            Init(RelationsProcessor).Process(solution, project, file);
            Init(MetricsProcessor).Process(solution, project, file);
        }
    }
}

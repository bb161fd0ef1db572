using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using Microsoft.Build.Construction;

namespace CSharpDeps
{
    /// <summary>
    /// One classic .csproj: its parsed files, its compiler settings and the compilation that
    /// resolves names across its files, its referenced assemblies and the projects it references.
    /// </summary>
    class CSharpProject
    {
        /// <summary>
        /// Loaded assemblies are shared by every project, so mscorlib and the like load once.
        /// </summary>
        private static readonly Dictionary<string, IUnresolvedAssembly> Assemblies = new Dictionary<string, IUnresolvedAssembly>();

        public readonly Solution Solution;
        public readonly string FileName;
        public readonly string AssemblyName;
        public readonly CompilerSettings CompilerSettings = new CompilerSettings();
        public readonly List<CSharpFile> Files = new List<CSharpFile>();

        private readonly List<string> assemblyPaths = new List<string>();
        private readonly List<string> projectReferences = new List<string>();
        private IProjectContent projectContent;
        private ICompilation compilation;

        public CSharpProject(Solution solution, string fileName)
        {
            Solution = solution;
            FileName = fileName;

            // Mono's MSBuild only evaluates a project opened from its root element; its
            // DirectoryPath is the current directory, so the folder comes from FullPath.
            var project = new Microsoft.Build.Evaluation.Project(ProjectRootElement.Open(fileName));
            var directory = Path.GetDirectoryName(project.FullPath);
            AssemblyName = project.GetPropertyValue("AssemblyName");

            foreach (var symbol in project.GetPropertyValue("DefineConstants").Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                CompilerSettings.ConditionalSymbols.Add(symbol);
            }

            var frameworkDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);
            assemblyPaths.Add(typeof(object).Assembly.Location);
            foreach (var reference in project.GetItems("Reference"))
            {
                var hintPath = reference.GetMetadataValue("HintPath");
                assemblyPaths.Add(string.IsNullOrEmpty(hintPath)
                    ? Path.Combine(frameworkDirectory, reference.EvaluatedInclude.Split(',')[0] + ".dll")
                    : Utils.NormalizePath(Path.Combine(directory, hintPath)));
            }

            foreach (var reference in project.GetItems("ProjectReference"))
            {
                projectReferences.Add(Utils.NormalizePath(Path.Combine(directory, reference.EvaluatedInclude)));
            }

            foreach (var item in project.GetItems("Compile"))
            {
                Files.Add(new CSharpFile(this, Utils.NormalizePath(Path.Combine(directory, item.EvaluatedInclude))));
            }
        }

        /// <summary>
        /// The project's own type system: its files and its references. A referenced project of
        /// the same solution is added as its own project content, so calls into it resolve to
        /// its classes.
        /// </summary>
        public IProjectContent ProjectContent
        {
            get
            {
                if (projectContent == null)
                {
                    projectContent = new CSharpProjectContent()
                        .SetAssemblyName(AssemblyName)
                        .SetProjectFileName(FileName)
                        .SetCompilerSettings(CompilerSettings)
                        .AddOrUpdateFiles(Files.Select(f => f.UnresolvedTypeSystemForFile))
                        .AddAssemblyReferences(assemblyPaths.Where(System.IO.File.Exists).Select(LoadAssembly))
                        .AddAssemblyReferences(projectReferences.Select(Solution.GetProject).Where(p => p != null).Select(p => p.ProjectContent));
                }
                return projectContent;
            }
        }

        public ICompilation Compilation
        {
            get { return compilation ?? (compilation = ProjectContent.CreateCompilation()); }
        }

        private static IUnresolvedAssembly LoadAssembly(string path)
        {
            IUnresolvedAssembly assembly;
            if (!Assemblies.TryGetValue(path, out assembly))
            {
                Assemblies[path] = assembly = new CecilLoader().LoadAssemblyFile(path);
            }
            return assembly;
        }
    }
}

/*
 * Turns a solution path into a Scopes tree. Analyze wraps AnalyzeSolution, which goes through each
 * project that CSharpDeps.Solution loads and runs a FileVisitor over the syntax tree of every
 * file, filling one Scopes.File per source file. Any exception from loading or analysis is printed
 * and becomes a null result, so callers must check for null.
 */
using System;
using Microsoft.Build.Evaluation;
using CSharpDeps.Scopes;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using CSharpDeps.Visitors;

namespace CSharpDeps
{
    public class Analyzer
    {
        public Scopes.Solution Analyze(string path)
        {
            // MSBuild's global collection keeps projects loaded between calls, so it is cleared
            // before each solution to stop projects from the previous argument being reused or
            // loaded twice. Mono's MSBuild does not implement the unload.
            try
            {
                ProjectCollection.GlobalProjectCollection.UnloadAllProjects();
            }
            catch (NotImplementedException) { }
            try
            {
                // The unload above must come first, so that this analysis works on projects
                // freshly loaded for this path.
                return AnalyzeSolution(path);
            }
            catch (Exception e)
            {
                // Only the message is printed. The stack trace is lost, and the caller gets null
                // instead of the exception.
                Console.WriteLine(e.Message);
                return null;
            }
        }

        public Scopes.Solution AnalyzeSolution(string path)
        {
            var collection = new CSharpDeps.Solution(path);
            var solution = new Scopes.Solution { Path = path };

            foreach (var project in collection.Projects)
            {
                var p = new Scopes.Project { Path = project.FileName };
                foreach (var file in project.Files)
                {
                    p.AddFile(AnalyzeFile(file));
                }
                solution.AddProject(p);
            }
            return solution;
        }

        private File AnalyzeFile(CSharpFile file)
        {
            var f = new Scopes.File(file.FileName);
            // A fresh resolver per file pairs the project's compilation with this file's own tree
            // and unresolved type system; CSharpFile.CreateResolver builds the same one.
            var resolver = new CSharpAstResolver(file.Project.Compilation, file.SyntaxTree, file.UnresolvedTypeSystemForFile);
            file.SyntaxTree.AcceptVisitor(new FileVisitor(resolver, f));
            return f;
        }
    }
}

/*
 * Parses one source file with its project's compiler settings and keeps the syntax tree and its
 * unresolved type system. Analyzer.AnalyzeFile later joins these with the project's compilation to
 * resolve symbols. Parse errors are printed but do not stop construction, so the tree may be
 * partial.
 */
using ICSharpCode.NRefactory.CSharp;
using Delimon.Win32.IO;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.CSharp.TypeSystem;
using System;

namespace CSharpDeps
{
    class CSharpFile
    {
        public readonly CSharpProject Project;
        public readonly string FileName;
        public SyntaxTree SyntaxTree;
        public CSharpUnresolvedFile UnresolvedTypeSystemForFile;

        public CSharpFile(CSharpProject project, string fileName)
        {
            this.Project = project;
            this.FileName = fileName;

            CSharpParser parser = new CSharpParser(project.CompilerSettings);
            // The stream is closed as soon as Parse returns.
            using (System.IO.FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                this.SyntaxTree = parser.Parse(fs, fileName);
            }

            if (parser.HasErrors)
            {
                Console.WriteLine("Error parsing " + fileName + ":");
                foreach (var error in parser.ErrorsAndWarnings)
                {
                    Console.WriteLine("  " + error.Region + " " + error.Message);
                }
            }
                    
            // This is built even when parsing reported errors, from whatever tree the parser
            // produced.
            this.UnresolvedTypeSystemForFile = SyntaxTree.ToTypeSystem();
        }

        public CSharpAstResolver CreateResolver() {
            return new CSharpAstResolver(this.Project.Compilation, this.SyntaxTree, this.UnresolvedTypeSystemForFile);
        }
    }
}

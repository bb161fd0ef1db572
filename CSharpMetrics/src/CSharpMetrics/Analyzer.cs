using CSharpMetrics.Scopes;
using CSharpMetrics.Visitors;
using ICSharpCode.NRefactory.CSharp;
using System.IO;

namespace CSharpMetrics
{
    /// <summary>
    /// Reads provided source file or source directory and makes an analysis over it.
    /// </summary>
    public class Analyzer
    {
        /// <summary>
        /// A new parser is built on every access, so no parser state is shared between analyses.
        /// </summary>
        private CSharpParser Parser
        {
            get
            {
                return new CSharpParser();
            }
        }

        /// <summary>
        /// Analyzes the given file and returns an object representation of it.
        /// The method is made for the single file analysis
        /// </summary>
        /// <param name="path">The file path to Anaylize</param>
        public Scopes.File Analyze(string path)
        {
            // FileMode.Open throws FileNotFoundException for a missing path; Main catches that and
            // moves on to the next argument.
            using (var fstream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return this.Analyze(path, fstream);
            }
        }

        public Scopes.File Analyze(string name, Stream source)
        {
            var syntaxTree = Parser.Parse(source, "");
            return this.Analyze(name, syntaxTree);
        }

        /// <summary>
        /// The visitor fills the File scope in place; the object returned is the one handed to the
        /// visitor.
        /// </summary>
        public Scopes.File Analyze(string path, SyntaxTree syntaxTree)
        {
            var file = new Scopes.File(path);
            var visitor = new FileVisitor(file);
            syntaxTree.AcceptVisitor(visitor);

            return file;
        } 
    }
}

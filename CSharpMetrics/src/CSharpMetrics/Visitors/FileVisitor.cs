/*
 * Fills a File scope from a whole syntax tree. A NamespaceVisitor collects the namespaces and
 * top-level classes, while this visitor counts using directives and lines.
 */
using CSharpMetrics.Scopes;
using ICSharpCode.NRefactory.CSharp;

namespace CSharpMetrics.Visitors
{
    /// <summary>
    /// The File visitor. Visits the relevant Syntax Tree nodes and updates the given File Scope object
    /// </summary>
    class FileVisitor : Visitor
    {
        public File File { get; private set; }

        public FileVisitor(File file)
        {
            this.File = file;
        }

        public override void VisitSyntaxTree(SyntaxTree syntaxTree)
        {
            var globalNamespace = new GlobalNamespace();
            // Top-level classes declared outside every namespace block are added to this global
            // namespace.
            syntaxTree.AcceptVisitor(new NamespaceVisitor(File, globalNamespace));
            
            base.VisitSyntaxTree(syntaxTree);

            File.LOC = this.LOC;
            File.CLOC = this.CLOC;
            
            // An empty global namespace is left out, so a file whose classes all sit in namespace
            // blocks shows no $global entry.
            if (globalNamespace.NrClasses > 0)
            {
                File.AddNamespace(globalNamespace);
            }
        }

        public override void VisitUsingDeclaration(UsingDeclaration usingDeclaration)
        {
            File.NrImports++;
            base.VisitUsingDeclaration(usingDeclaration);
        }

        public override void VisitUsingAliasDeclaration(UsingAliasDeclaration usingDeclaration)
        {
            File.NrImports++;
            base.VisitUsingAliasDeclaration(usingDeclaration);
        }
    }
}

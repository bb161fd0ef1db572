/*
 * Root visitor for one syntax tree. Types declared outside any namespace are collected into a
 * GlobalNamespace, while the NamespaceVisitor it starts adds namespace blocks to the Scopes.File.
 */
using CSharpDeps.Scopes;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpDeps.Visitors
{
    class FileVisitor : Visitor
    {
        public Scopes.File File { get; private set; }

        public FileVisitor(CSharpAstResolver resolver, Scopes.File file)
            : base(resolver)
        {
            this.File = file;
        }

        public override void VisitSyntaxTree(SyntaxTree syntaxTree)
        {
            var globalNs = new GlobalNamespace();
            syntaxTree.AcceptVisitor(new NamespaceVisitor(this.Resolver, File, globalNs));
            base.VisitSyntaxTree(syntaxTree);

            // The global namespace is stored only if a class landed in it, so a file whose types
            // are all inside namespaces gets no empty global entry.
            if (globalNs.Classes.Count > 0)
            {
                File.AddNamespace(globalNs);
            }
        }
    }
}

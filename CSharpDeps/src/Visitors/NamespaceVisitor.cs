/*
 * Collects the top-level types of one namespace scope into a Scopes.Namespace, and hands each
 * nested namespace block to a new NamespaceVisitor with its own Namespace. Each type becomes a
 * Class that a ClassVisitor fills before it is added to the current namespace.
 */
using System.Collections.Generic;
using CSharpDeps.Scopes;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpDeps.Visitors
{
    class NamespaceVisitor : ClassContainerVisitor
    {
        public Scopes.File File { get; private set; }
        public Scopes.Namespace Namespace { get; private set; }
        protected Stack<Class> Classes = new Stack<Class>();

        public NamespaceVisitor(CSharpAstResolver resolver, Scopes.File file, Scopes.Namespace ns)
            : base(resolver)
        {
            this.File = file;
            this.Namespace = ns;
        }

        public override void VisitNamespaceDeclaration(NamespaceDeclaration namespaceDeclaration)
        {
            var ns = new Scopes.Namespace(namespaceDeclaration.FullName);
            // The child visitor gets a fresh Namespace, so the block's types are not added to this
            // one. The block goes straight into the File once its contents are collected, not
            // under the current namespace.
            VisitChildren(namespaceDeclaration, new NamespaceVisitor(this.Resolver, File, ns));
            File.AddNamespace(ns);
        }

        public override void VisitTypeDeclaration(TypeDeclaration typeDeclaration)
        {
            var type = TranslateType(typeDeclaration.ClassType);
            // Types found at this level get no Parent.
            var klass = new Class(type, Namespace, null, typeDeclaration.Name);
            DecorateClass(klass, typeDeclaration);

            VisitChildren(typeDeclaration, new ClassVisitor(this.Resolver, klass));
            // The class is added only after the ClassVisitor has filled it, because AddClass may
            // merge it into an existing entry.
            Namespace.AddClass(klass);
        }
    }
}

/*
 * Walks the contents of one namespace. Each nested namespace block gets its own scope and visitor
 * and is registered on the file. Each top-level class or struct gets a Class scope filled by a
 * ClassVisitor, while interfaces and enums are traversed without any scope.
 */
using CSharpMetrics.Scopes;
using ICSharpCode.NRefactory.CSharp;
using System;
using System.Collections.Generic;

namespace CSharpMetrics.Visitors
{
    class NamespaceVisitor : Visitor
    {
        protected Stack<Class> Classes = new Stack<Class>();

        public File File { get; private set; }
        public Namespace Namespace { get; private set; }

        public NamespaceVisitor(File file, Namespace ns)
        {
            this.File = file;
            this.Namespace = ns;
        }

        public override void VisitNamespaceDeclaration(NamespaceDeclaration namespaceDeclaration)
        {
            var ns = new Namespace(namespaceDeclaration.FullName);
            // Nested namespace blocks register directly on the file under their own full name, not
            // inside this namespace.
            this.VisitChildren(namespaceDeclaration, new NamespaceVisitor(File, ns));
            File.AddNamespace(ns);
        }

        public override void VisitTypeDeclaration(TypeDeclaration typeDeclaration)
        {
            switch (typeDeclaration.ClassType)
            {
                case ClassType.Class:
                case ClassType.Struct:
                    // Parent is null because this is a top-level type.
                    var klass = new Class(Namespace, null, typeDeclaration.Name);
                    this.VisitChildren(typeDeclaration, new ClassVisitor(klass));
                    Namespace.AddClass(klass);
                    break;
                case ClassType.Interface:
                case ClassType.Enum:
                    base.VisitTypeDeclaration(typeDeclaration);
                    break;
            }
        }
    }
}

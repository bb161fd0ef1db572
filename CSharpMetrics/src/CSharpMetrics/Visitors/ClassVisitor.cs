/*
 * Walks the members of one class or struct and fills its Class scope. Fields and properties raise
 * the field count, and each method is measured by its own MethodVisitor and then added. Nested
 * classes and structs get a new child scope and visitor. Line counts are copied in after the
 * children have been walked.
 */
using ICSharpCode.NRefactory.CSharp;
using System;

namespace CSharpMetrics.Visitors
{
    class ClassVisitor : Visitor
    {
        protected Scopes.Class Class { get; set; }

        public ClassVisitor(Scopes.Class klass)
        {
            this.Class = klass;
        }

        protected override void VisitedChildren(AstNode node)
        {
            Class.LOC = this.LOC;
            Class.CLOC = this.CLOC;
        }

        public override void VisitTypeDeclaration(TypeDeclaration typeDeclaration)
        {
            switch (typeDeclaration.ClassType)
            {
                case ClassType.Class:
                case ClassType.Struct:
                    var klass = new Scopes.Class(Class.Namespace, Class, typeDeclaration.Name);
                    // The child's members are walked before AddChild, so a same-named child
                    // already present receives complete data when merged.
                    this.VisitChildren(typeDeclaration, new ClassVisitor(klass));
                    Class.AddChild(klass);
                    break;
                
                case ClassType.Interface:
                case ClassType.Enum:
                    base.VisitTypeDeclaration(typeDeclaration);
                    break;
            }
        }

        public override void VisitMethodDeclaration(MethodDeclaration methodDeclaration)
        {
            var method = new Scopes.Method(Class, methodDeclaration.Name);
            methodDeclaration.AcceptVisitor(new MethodVisitor(method));
            Class.AddMethod(method);

            // Walking the method again here lets this visitor count the method's lines toward the
            // class totals.
            base.VisitMethodDeclaration(methodDeclaration);
        }

        public override void VisitPropertyDeclaration(PropertyDeclaration propertyDeclaration)
        {
            Class.NrFields++;
            base.VisitPropertyDeclaration(propertyDeclaration);
        }

        public override void VisitFieldDeclaration(FieldDeclaration fieldDeclaration)
        {
            Class.NrFields++;
            base.VisitFieldDeclaration(fieldDeclaration);
        }
    }
}

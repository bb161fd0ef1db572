/*
 * Visits the members of one type declaration and records them on the Class this visitor was made
 * for. A nested type gets its own Class and a fresh ClassVisitor. Methods and constructors get a
 * Method that a MethodVisitor fills from their bodies. Fields and properties become Property
 * entries. The member handlers then call the base visit, which continues the walk into the
 * member's subtree with this visitor.
 */
using CSharpDeps.Scopes;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpDeps.Visitors
{
    class ClassVisitor : ClassContainerVisitor
    {
        protected Class Class { get; set; }

        public ClassVisitor(CSharpAstResolver resolver, Class klass)
            : base(resolver)
        {
            this.Class = klass;
        }

        public override void VisitTypeDeclaration(TypeDeclaration typeDeclaration)
        {
            var type = TranslateType(typeDeclaration.ClassType);
            // The nested class takes the enclosing class's namespace and records that class as
            // Parent.
            var subClass = new Class(type, Class.Namespace, Class, typeDeclaration.Name);
            DecorateClass(subClass, typeDeclaration);

            // A new visitor bound to subClass walks the children, so members of the nested type
            // land on it and not on this class. There is no base call, so this visitor does not
            // descend into the nested type itself. The child is attached only after it is filled,
            // because AddChild may merge it by copying its methods at that moment.
            VisitChildren(typeDeclaration, new ClassVisitor(Resolver, subClass));
            Class.AddChild(subClass);
        }

        public override void VisitConstructorDeclaration (ConstructorDeclaration constructorDeclaration)
        {
            var constructor = Resolver.Resolve(constructorDeclaration) as MemberResolveResult;
            // Only members that resolve to a DefaultResolvedMethod are recorded; anything else is
            // skipped silently.
            if (constructor != null && constructor.Member is DefaultResolvedMethod)
            {
                var method = constructor.Member as DefaultResolvedMethod;
                // The stored name is the resolved member's name followed by the text from
                // Method.ParameterInfo.
                var newMethod = new Method(Class, string.Format("{0}{1}", method.Name, Method.ParameterInfo(method)));
                constructorDeclaration.AcceptVisitor(new MethodVisitor(Resolver, newMethod));
                Class.AddMethod(newMethod);
            }

            base.VisitConstructorDeclaration(constructorDeclaration);
        }

        public override void VisitMethodDeclaration(MethodDeclaration methodDeclaration)
        {
            var method = Resolver.Resolve(methodDeclaration) as MemberResolveResult;
            if (method != null && method.Member is DefaultResolvedMethod)
            {
                var m = method.Member as DefaultResolvedMethod;
                var newMethod = new Method(Class, string.Format("{0}{1}", m.Name, Method.ParameterInfo(m)));
                methodDeclaration.AcceptVisitor(new MethodVisitor(Resolver, newMethod));
                Class.AddMethod(newMethod);
            }

            base.VisitMethodDeclaration(methodDeclaration);
        }

        public override void VisitFieldDeclaration(FieldDeclaration fieldDeclaration)
        {
            foreach (var variable in fieldDeclaration.Variables)
            {
                // Each declarator in a statement like "int a, b;" is resolved on its own, giving
                // one Property per variable.
                var field = Resolver.Resolve(variable) as MemberResolveResult;
                if (field != null)
                {
                    Class.AddProperty(field);
                }
            }

            base.VisitFieldDeclaration(fieldDeclaration);
        }

        public override void VisitPropertyDeclaration(PropertyDeclaration propertyDeclaration)
        {
            var property = Resolver.Resolve(propertyDeclaration) as MemberResolveResult;
            if (property != null)
            {
                Class.AddProperty(property);
            }

            base.VisitPropertyDeclaration(propertyDeclaration);
        }
    }
}

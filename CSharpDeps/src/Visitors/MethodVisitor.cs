/*
 * Walks a constructor or method declaration and records on its Method each call, object creation
 * and member reference that resolves to the expected result kind. Each handler then calls the base
 * visit, so nested expressions, such as arguments or chained calls, are recorded too.
 */
using CSharpDeps.Scopes;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.CSharp.Resolver;

using ICSharpCode.NRefactory.Semantics;

namespace CSharpDeps.Visitors
{
    class MethodVisitor : Visitor
    {
        protected Method Method { get; set; }

        public MethodVisitor(CSharpAstResolver resolver, Method method)
            : base(resolver)
        {
            this.Method = method;
        }

        public override void VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            // A call that resolves to anything other than an InvocationResolveResult is ignored.
            var invocation = Resolver.Resolve(invocationExpression) as InvocationResolveResult;
            if (invocation != null)
            {
                Method.AddInvocation(invocation);
            }

            base.VisitInvocationExpression(invocationExpression);
        }

        public override void VisitObjectCreateExpression(ObjectCreateExpression objectCreateExpression)
        {
            // A "new" expression also resolves to an invocation of a constructor, so it is stored
            // together with method calls.
            var invocation = Resolver.Resolve(objectCreateExpression) as InvocationResolveResult;
            if (invocation != null)
            {
                Method.AddInvocation(invocation);
            }

            base.VisitObjectCreateExpression(objectCreateExpression);
        }

        public override void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            var member = Resolver.Resolve(memberReferenceExpression) as MemberResolveResult;
            if (member != null)
            {
                Method.AddMemberAccess(member);
            }

            base.VisitMemberReferenceExpression(memberReferenceExpression);
        }
    }
}

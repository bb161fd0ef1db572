/*
 * Base for all the visitors. It holds the shared resolver and adds a VisitedChildren hook that
 * runs after a node's children have been walked. The two-argument VisitChildren walks the children
 * with another visitor, which is how a parent hands a subtree to a child visitor.
 */
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;

namespace CSharpDeps.Visitors
{
    abstract class Visitor : DepthFirstAstVisitor
    {
        protected CSharpAstResolver Resolver;

        public Visitor(CSharpAstResolver resolver)
        {
            Resolver = resolver;
        }

        protected void VisitChildren(AstNode node, Visitor visitor) {
            foreach (var n in node.Children)
            {
                n.AcceptVisitor(visitor);
            }
            // The hook fires on the child visitor that did the walk, not on this one.
            visitor.VisitedChildren(node);
        }

        protected override void VisitChildren(AstNode node)
        {
            base.VisitChildren(node);
            VisitedChildren(node);
        }

        protected virtual void VisitedChildren(AstNode node) { }
    }
}

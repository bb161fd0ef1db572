using CSharpMetrics.Scopes;
using ICSharpCode.NRefactory.CSharp;
using System;
using System.Linq;

namespace CSharpMetrics.Visitors
{
    /// <summary>
    /// Abstract base class from which all visitors inherit. Provides the LOC and CLOC counting attributes.
    /// </summary>
    abstract class Visitor : DepthFirstAstVisitor
    {
        /// <summary>
        /// Each visitor instance keeps its own counts; the scopes copy them in VisitedChildren.
        /// </summary>
        protected int LOC { get; set; }
        protected int CLOC { get; set; }

        /// <summary>
        /// Walks the children of node with another visitor and then lets that visitor finish; node
        /// itself is not visited.
        /// </summary>
        protected void VisitChildren(AstNode node, Visitor visitor)
        {
            foreach (AstNode child in node.Children)
            {
                child.AcceptVisitor(visitor);
            }

            visitor.VisitedChildren(node);
        }

        /// <summary>
        /// Every default walk ends in VisitedChildren, so derived visitors get this call after each
        /// node, the outermost one last.
        /// </summary>
        protected override void VisitChildren(AstNode node)
        {
            base.VisitChildren(node);
            this.VisitedChildren(node);
        }

        protected virtual void VisitedChildren(AstNode node) { }

        #region LOC & CLOC count

        public override void VisitComment(Comment comment)
        {
            switch (comment.CommentType)
            {
                // Single Line comments
                case CommentType.SingleLine:
                    // And marked for documentation are somewhat similar,
                    // indeed in the case of other XML tags the first 'marked for documentation' tag will still report for CLOC,
                    // but won't actually be part of the documentation generated.
                case CommentType.Documentation:
                    // A line comment counts only when it starts a line; a comment after code on
                    // the same line adds nothing.
                    if (comment.StartsLine) CLOC++;
                    break;
                // Multi Line comments
                case CommentType.MultiLineDocumentation:
                case CommentType.MultiLine:
                    if (comment.StartsLine)
                    {
                        if (comment.NextSibling == null || comment.NextSibling.Role == Roles.NewLine)
                        {
                            // The first line is counted by the preceding newline in VisitNewLine,
                            // so LOC gets the rest. Example: 3 lines give CLOC +3, LOC +2.
                            int lines = comment.Content.Split(new char[] { '\n' }).Length;
                            LOC += lines - 1;
                            CLOC += lines;
                        }
                    }
                    break;
            }
            
            base.VisitComment(comment);
        }

        public override void VisitNewLine(NewLineNode newLineNode)
        {
            // Empty lines that ends with a comment never reach here
            if (newLineNode.NextSibling != null && newLineNode.NextSibling.Role != Roles.NewLine)
            {
                LOC++;
            }

            Console.WriteLine("Lines:" + LOC);
            base.VisitNewLine(newLineNode);
        }

        #endregion
    }
}

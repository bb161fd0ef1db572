/*
 * Measures one method's body. Complexity starts from the Method's value of 1 and rises by one at
 * each branch, loop, switch section, ternary, throw, goto, and return nested below the method
 * body. Invocations count calls and object creations. Nesting depth is tracked by CaptureDepth
 * around each block-opening construct, and the deepest level is copied onto the Method with the
 * line counts.
 */
using CSharpMetrics.Scopes;
using ICSharpCode.NRefactory.CSharp;
using System;
using System.Linq;

namespace CSharpMetrics.Visitors
{
    class MethodVisitor : Visitor
    {
        protected Scopes.Method Method { get; set; }
        protected int Depth { get; set; }
        protected int MaxDepth { get; set; }

        public MethodVisitor(Scopes.Method method)
        {
            this.Method = method;
        }

        /// <summary>
        /// Runs after every VisitChildren call, and the call for the method declaration itself
        /// finishes last, so the copied values are the final ones.
        /// </summary>
        protected override void VisitedChildren(AstNode node)
        {
            Method.LOC = LOC;
            Method.CLOC = CLOC;
            Method.MaxDepth = MaxDepth;
        }

        public override void VisitParameterDeclaration(ParameterDeclaration parameterDeclaration)
        {
            // Stores the parameter's type text, not its name, so Prototype shows types.
            Method.AddParam(parameterDeclaration.Type.ToString());

            base.VisitParameterDeclaration(parameterDeclaration);
        }

        public override void VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            Method.Invocations++;

            base.VisitInvocationExpression(invocationExpression);
        }

        /// <summary>
        /// Object creations count as invocations too, so new Foo(Bar()) adds two.
        /// </summary>
        public override void VisitObjectCreateExpression(ObjectCreateExpression objectCreateExpression)
        {
            Method.Invocations++;

            base.VisitObjectCreateExpression(objectCreateExpression);
        }

        #region For the McCabe Complexity

        /// <summary>
        /// Takes over the whole traversal of the if statement. The condition is visited at the
        /// current depth, so a ?: inside it still adds one.
        /// </summary>
        public override void VisitIfElseStatement(IfElseStatement ifElseStatement)
        {
            IncreaseComplexity();
            ifElseStatement.Condition.AcceptVisitor(this);
            CaptureDepth(delegate { ifElseStatement.TrueStatement.AcceptVisitor(this); });

            // An else-if is visited without a level of its own, so if / else if / else reaches
            // depth 1 in every branch instead of stacking.
            if (ifElseStatement.FalseStatement is IfElseStatement)
            {
                ifElseStatement.FalseStatement.AcceptVisitor(this);
            }
            else
            {
                CaptureDepth(delegate { ifElseStatement.FalseStatement.AcceptVisitor(this); });
            }
        }

        /// <summary>
        /// Logical &amp;&amp; and || have no override and add nothing; a ?: adds one like an if.
        /// </summary>
        public override void VisitConditionalExpression(ConditionalExpression conditionalExpression)
        {
            IncreaseComplexity();
            base.VisitConditionalExpression(conditionalExpression);
        }

        public override void VisitForeachStatement(ForeachStatement foreachStatement)
        {
            IncreaseComplexity();
            CaptureDepth(delegate { base.VisitForeachStatement(foreachStatement); });
        }

        public override void VisitForStatement(ForStatement forStatement)
        {
            IncreaseComplexity();
            CaptureDepth(delegate { base.VisitForStatement(forStatement); });
        }

        public override void VisitWhileStatement(WhileStatement whileStatement)
        {
            IncreaseComplexity();
            CaptureDepth(delegate { base.VisitWhileStatement(whileStatement); });
        }

        public override void VisitDoWhileStatement(DoWhileStatement doWhileStatement)
        {
            IncreaseComplexity();
            CaptureDepth(delegate { base.VisitDoWhileStatement(doWhileStatement); });
        }

        /// <summary>
        /// Each section adds one whether it carries one label or several, so case 0: case 1: counts
        /// once, and default counts too.
        /// </summary>
        public override void VisitSwitchSection(SwitchSection switchSection)
        {
            IncreaseComplexity();
            CaptureDepth(delegate { base.VisitSwitchSection(switchSection); });
        }

        public override void VisitReturnStatement(ReturnStatement returnStatement)
        {
            // A return whose grandparent is the member declaration sits directly in the method
            // body and adds nothing. A return inside an if or loop block adds one as an extra
            // exit.
            if (returnStatement.Parent.Parent.Role != Roles.TypeMemberRole)
            {
                IncreaseComplexity();
            }

            base.VisitReturnStatement(returnStatement);
        }

        public override void VisitThrowStatement(ThrowStatement throwStatement) 
        {
            IncreaseComplexity();
            base.VisitThrowStatement(throwStatement);
        }

        public override void VisitGotoStatement(GotoStatement gotoStatement)
        {
            IncreaseComplexity();
            base.VisitGotoStatement(gotoStatement);
        }

        public override void VisitGotoCaseStatement(GotoCaseStatement gotoCaseStatement)
        {
            IncreaseComplexity();
            base.VisitGotoCaseStatement(gotoCaseStatement);
        }

        public override void VisitGotoDefaultStatement(GotoDefaultStatement gotoDefaultStatement)
        {
            IncreaseComplexity();
            base.VisitGotoDefaultStatement(gotoDefaultStatement);
        }

        #endregion

        #region For the MaxDepth

        public override void VisitCheckedStatement(CheckedStatement checkedStatement)
        {
            this.CaptureDepth(delegate { base.VisitCheckedStatement(checkedStatement); });
        }

        public override void VisitUncheckedStatement(UncheckedStatement uncheckedStatement)
        {
            CaptureDepth(delegate { base.VisitUncheckedStatement(uncheckedStatement); });
        }

        public override void VisitUsingStatement(UsingStatement usingStatement)
        {
            CaptureDepth(delegate { base.VisitUsingStatement(usingStatement); });
        }

        /// <summary>
        /// The try block and each catch clause open a level, while the finally block is walked at
        /// the current depth.
        /// </summary>
        public override void VisitTryCatchStatement(TryCatchStatement tryCatchStatement)
        {
            CaptureDepth(delegate { tryCatchStatement.TryBlock.AcceptVisitor(this); });
            tryCatchStatement.CatchClauses.AcceptVisitor(this);
            tryCatchStatement.FinallyBlock.AcceptVisitor(this);
        }

        public override void VisitCatchClause(CatchClause catchClause)
        {
            CaptureDepth(delegate { base.VisitCatchClause(catchClause); });
        }

        #endregion

        #region Helper methods

        protected void IncreaseComplexity()
        {
            Method.Complexity++;
        }

        /// <summary>
        /// Nested wrappers add up, so a loop inside an if body reaches depth 2.
        /// </summary>
        protected void CaptureDepth(Action action)
        {
            this.IncreaseDepth();
            action();
            this.DecreaseDepth();
        }

        protected void IncreaseDepth()
        {
            this.Depth++;
        }

        protected void DecreaseDepth()
        {
            // The maximum is taken before stepping back, so the level being left is the one
            // recorded.
            this.MaxDepth = Math.Max(this.MaxDepth, this.Depth);
            this.Depth--;
        }

        #endregion
    }
}

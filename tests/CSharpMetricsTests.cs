/*
 * Runs the CSharpMetrics Analyzer on a sample source file and on small snippets wrapped into a
 * class, then checks its counts. Those counts are complexity, invocations, nesting depth,
 * parameters, imports, comment lines, and the merging of same-named namespaces and classes.
 */
using System.IO;
using System.Linq;
using System.Text;
using CSharpMetrics;
using Xunit;

namespace Tests
{
    public class CSharpMetricsTests
    {
        static CSharpMetrics.Scopes.File Analyze(string source)
        {
            // Source is analyzed from a memory stream, so no file is needed. "t.cs" is only the
            // name given to it.
            return new Analyzer().Analyze("t.cs", new MemoryStream(Encoding.UTF8.GetBytes(source)));
        }

        static CSharpMetrics.Scopes.Method Method(string body, string signature = "int M(int a, string s)")
        {
            // The snippet is placed in class C with no namespace, which the analyzer keys as
            // "$global".
            var file = Analyze("using System; class C { " + signature + " { " + body + " } }");
            return file.Namespaces["$global"].Classes["C"].Methods.Single();
        }

        [Fact]
        public void AnalyzesTheSampleFileAsTheProgramDoes()
        {
            var file = new Analyzer().Analyze("../../../../CSharpMetrics/src/CSharpMetrics/Test.cs");

            var ns = file.Namespaces["CSharpMetrics"];
            var test = ns.Classes["Test"];
            // Prototypes use source type keywords such as int, unlike the System.Int32 names of
            // CSharpDeps.
            Assert.Equal(new[] { "Switch(int)", "Logic(int, int, int)", "ToString()" }, test.Methods.Select(m => m.Prototype));
            Assert.Equal("Method()", test.Children["Inner"].Methods.Single().Prototype);
            Assert.Equal(2, file.NrImports);
            Assert.Equal(1, file.NrClasses);
            Assert.True(file.LOC > 0 && file.CLOC > 0);
            // File complexity is checked against the sum over the methods of Test.
            Assert.Equal(test.Methods.Sum(m => m.Complexity), file.Complexity);
        }

        [Fact]
        public void MissingFileThrowsFileNotFound()
        {
            // A missing file throws here, while the CSharpDeps Analyzer returns null for a missing
            // solution.
            Assert.Throws<FileNotFoundException>(() => new Analyzer().Analyze("nope.cs"));
        }

        [Fact]
        public void IfConditionIsWalked()
        {
            var method = Method("if (Check(a) ? a > 1 : a < -1) { return 1; } return 0;");
            // The Check call inside the if condition is counted, which shows the condition
            // expression is walked.
            Assert.Equal(1, method.Invocations);
            Assert.Equal(4, method.Complexity);
        }

        [Fact]
        public void TryBlockIsCountedOnce()
        {
            var method = Method("try { s.Trim(); } catch (Exception) { throw; } finally { s.Trim(); }", "void M(string s)");
            // The Trim calls in both the try and the finally block count, while the rethrow adds
            // no invocation.
            Assert.Equal(2, method.Invocations);
            Assert.Equal(2, method.Complexity);
            // Try, catch and finally together add one level of depth, not one each.
            Assert.Equal(1, method.MaxDepth);
        }

        [Fact]
        public void DecisionsAndObjectCreationsAreCounted()
        {
            var method = Method("switch (a) { case 0: case 1: return 1; default: break; } for (;;) { while (a > 0) { new object(); } } foreach (var c in s) { do { } while (false); } return 0;");
            Assert.Equal(1 + 2 + 1 + 1 + 1 + 1 + 1, method.Complexity);
            // The object creation inside the while loop is counted as the one invocation.
            Assert.Equal(1, method.Invocations);
            // Depth reaches 2 through while inside for, and through do inside foreach.
            Assert.Equal(2, method.MaxDepth);
            // Params holds only the parameter types, in order.
            Assert.Equal(new[] { "int", "string" }, method.Params);
        }

        [Fact]
        public void ElseIfChainStaysAtOneLevel()
        {
            var method = Method("if (a == 1) { } else if (a == 2) { } else if (a == 3) { } else { } return 0;");
            Assert.Equal(4, method.Complexity);
            // Each else if continues the chain rather than nesting, so depth stays 1.
            Assert.Equal(1, method.MaxDepth);
        }

        [Fact]
        public void CommentsLinesAndImportsAreCounted()
        {
            var file = Analyze("using System;\nusing IO = System.IO;\n// one\nclass C\n{\n    /* two\n       three */\n    int x; // trailing\n}\n");
            // An alias directive such as "using IO = System.IO;" counts as an import, just like a
            // plain one.
            Assert.Equal(2, file.NrImports);
            Assert.Equal(3, file.CLOC);
        }

        [Fact]
        public void SameNamedDeclarationsMerge()
        {
            var file = Analyze("namespace N { partial class C { void A() { } class I { } } } namespace N { partial class C { int f; void B() { } class I { void D() { } } } } class G { }");
            var c = file.Namespaces["N"].Classes["C"];
            // Method lists of both partial parts of C merge into one list, and the field of the
            // second part is counted once.
            Assert.Equal(new[] { "A", "B" }, c.Methods.Select(m => m.Name));
            Assert.Equal(1, c.NrFields);
            Assert.Equal("D", c.Children["I"].Methods.Single().Name);
            Assert.Equal("G", file.Namespaces["$global"].Classes["G"].FullName);
            Assert.Equal("N.C", c.FullName);
        }
    }
}

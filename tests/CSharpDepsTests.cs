/*
 * Runs the CSharpDeps Analyzer on the sample solution and on small solutions written to temporary
 * folders, and checks what it resolves. The checks cover call counts per resolved callee, member
 * accesses, inheritance, the null result for paths that are not solutions, conditional
 * compilation, overloads and generics, partial-class merging and path normalization.
 */
using System.IO;
using System.Linq;
using CSharpDeps;
using Xunit;

namespace Tests
{
    public class CSharpDepsTests
    {
        const string Sample = "../../../../CSharpDeps/sample/Sample.sln";

        /// <summary>
        /// Writes a solution of one classic project holding the given source and analyzes it.
        /// </summary>
        static CSharpDeps.Scopes.Class[] AnalyzeSource(string source, string defines = "")
        {
            // Each call gets a fresh random folder, so the tests never share files.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.WriteAllText(Path.Combine(dir, "S.sln"), "Microsoft Visual Studio Solution File, Format Version 12.00\nProject(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"P\", \"P\\P.csproj\", \"{1}\"\nEndProject\n");
            Directory.CreateDirectory(Path.Combine(dir, "P"));
            // The defines argument becomes the project's DefineConstants, which is what decides
            // which #if blocks the analyzer sees.
            File.WriteAllText(Path.Combine(dir, "P", "P.csproj"), "<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><AssemblyName>P</AssemblyName><DefineConstants>" + defines + "</DefineConstants></PropertyGroup><ItemGroup><Reference Include=\"System\" /><Compile Include=\"A.cs\" /></ItemGroup></Project>");
            File.WriteAllText(Path.Combine(dir, "P", "A.cs"), source);
            var solution = new Analyzer().Analyze(Path.Combine(dir, "S.sln"));
            // Single() needs exactly one project with exactly one file. Classes are gathered from
            // every namespace, so global-namespace classes are included.
            return solution.Projects.Single().Files.Single().Namespaces.Values.SelectMany(n => n.Classes.Values).ToArray();
        }

        [Fact]
        public void ResolvesCallsAcrossTheSampleSolutionsProjects()
        {
            var solution = new Analyzer().Analyze(Sample);

            // Projects[0] is Lib and Projects[1] is App, as the lookups below rely on.
            Assert.Equal(2, solution.Projects.Count);
            var program = solution.Projects[1].Files.Single().Namespaces["App"].Classes["Program"];
            var main = program.Methods.Single();
            Assert.Equal("Main(System.String[])", main.Name);
            // Calls are keyed by the callee's full name, with fully qualified parameter types, and
            // each value is a count.
            var calls = main.Invocations.Values.ToDictionary(c => c.FullName, c => c.Invocations);
            // A constructor call is named as the type's full name followed by ".ctor".
            Assert.Equal(1, calls["Lib.Greeter..ctor(System.String)"]);
            // A call through the interface is recorded against the interface member, apart from
            // the Greeter overload called directly.
            Assert.Equal(1, calls["Lib.IGreeter.Greet(System.String)"]);
            Assert.Equal(1, calls["Lib.Greeter.Greet(System.String, System.Int32)"]);
            Assert.Equal(2, calls["System.Console.WriteLine(System.String)"]);
            Assert.Equal(1, main.MemberAccesses["Lib.Greeter.Prefix"].Accesses);

            var loud = solution.Projects[1].Files.Single().Namespaces["App"].Classes["LoudGreeter"];
            Assert.Equal("Lib.Greeter", loud.Inherits.FullName);
            var greeter = solution.Projects[0].Files.Single().Namespaces["Lib"].Classes["Greeter"];
            Assert.Equal("Lib.IGreeter", greeter.Implements.Single().FullName);
            Assert.Equal("Prefix", greeter.Properties.Single().Name);
        }

        [Fact]
        public void PathThatIsNotASolutionGivesNull()
        {
            // A missing .sln and an existing file that is not a solution both give null rather
            // than an exception.
            Assert.Null(new Analyzer().Analyze("nope.sln"));
            Assert.Null(new Analyzer().Analyze("../../../../CSharpDeps/sample/App/Program.cs"));
        }

        [Fact]
        public void DefineConstantsSelectConditionalCode()
        {
            const string source = "class C { void M() { \n#if DEBUG\nSystem.Console.WriteLine(1);\n#endif\n } }";
            // With "DEBUG;TRACE" the #if DEBUG block is compiled, so its WriteLine call is the one
            // invocation; with no defines it vanishes.
            Assert.Single(AnalyzeSource(source, "DEBUG;TRACE").Single().Methods.Single().Invocations);
            Assert.Empty(AnalyzeSource(source).Single().Methods.Single().Invocations);
        }

        [Fact]
        public void OverloadsAndGenericCallsAreCountedApart()
        {
            var m = AnalyzeSource("class C { void F(int a) { } void F(string s) { } T G<T>(T t) { return t; } void M() { F(1); F(2); F(\"x\"); G(1); } }")
                .Single().Methods.Single(x => x.Name == "M()");
            // These calls are keyed by the short name, so overloads differ only by their parameter
            // types.
            var calls = m.Invocations.Values.ToDictionary(c => c.Name, c => c.Invocations);
            // F(1) and F(2) both resolve to F(System.Int32), giving 2.
            Assert.Equal(2, calls["F(System.Int32)"]);
            Assert.Equal(1, calls["F(System.String)"]);
            // The generic method keeps its type parameter in the name, while the argument type
            // comes from the inferred int.
            Assert.Equal(1, calls["G<T>(System.Int32)"]);
        }

        [Fact]
        public void PartialClassesMergeAndNestedTypesStayChildren()
        {
            // Two namespace N blocks each hold part of C, and G sits in the global namespace.
            var classes = AnalyzeSource("namespace N { partial class C { void A() { } class I { } } } namespace N { partial class C : System.IDisposable { public void Dispose() { } } } class G { }");
            var c = classes.Single(k => k.Name == "C");
            // Methods of both partial parts merge in declaration order.
            Assert.Equal(new[] { "A()", "Dispose()" }, c.Methods.Select(m => m.Name));
            // The nested class is reached through C.Children, yet its FullName is "N.I", without
            // C.
            Assert.Equal("N.I", c.Children["I"].FullName);
            Assert.Equal("G", classes.Single(k => k.Name == "G").FullName);
        }

        [Fact]
        public void NormalizePathFoldsDotsAndSeparators()
        {
            // "b/.." cancels, "./" is dropped, and separators become backslashes.
            Assert.Equal("a\\c\\d", Utils.NormalizePath("a/b/../c/./d"));
            // Leading ".." is kept. "App/.." cancels, and the next ".." adds a second level,
            // giving "..\..\Lib\Lib.csproj".
            Assert.Equal("..\\..\\Lib\\Lib.csproj", Utils.NormalizePath("../App/../../Lib/Lib.csproj"));
        }
    }
}

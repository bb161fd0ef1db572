/*
 * Prints one analyzed file to the console. It starts with a header holding the file name and its
 * line, comment-line and import counts. Then it prints each namespace, each class beneath it, and
 * one line per method giving its prototype, complexity, invocation count and maximum nesting
 * depth.
 */
using CSharpMetrics.Scopes;
using CSharpMetrics.Visitors;
using ICSharpCode.NRefactory.CSharp;
using System;

namespace CSharpMetrics
{
    /// <summary>
    /// The Results Writer representing the first on the scene idea on how to show the results.
    /// It's pure console rendering, on 2 levels - class / method
    /// </summary>
    class ResultsWriter
    {
        public void Write(File file)
        {
            Console.WriteLine("#####################################");
            Console.WriteLine("  {0}", file.Name);
            Console.WriteLine("#####################################");

            Console.WriteLine();

            Console.WriteLine("  LOC: {0}", file.LOC);
            Console.WriteLine("  CLOC: {0}", file.CLOC);
            Console.WriteLine("  IDEP: {0}", file.NrImports);
            Console.WriteLine();

            foreach (var ns in file.Namespaces.Values)
            {
                Console.WriteLine("    Namespace: {0}", ns.FullName);
                Console.WriteLine("  ===================================");
                Console.WriteLine();

                foreach (var klass in ns.Classes.Values)
                {
                    PrintClassResult(klass);
                }

                Console.WriteLine();
            }

            Console.WriteLine();
        }

        /// <summary>
        /// Recurses into nested classes, passing the dotted name built so far as the prefix. A
        /// class Inner inside Test prints as Test.Inner, and a class X inside that prints as
        /// Test.Inner.X; top-level calls pass null and print the bare name.
        /// </summary>
        protected void PrintClassResult(Class klass, string prefix = null)
        {
            var className = (prefix == null) ? klass.Name : prefix + "." + klass.Name;
            Console.WriteLine("      Class: {0}", className);
            Console.WriteLine("    ---------------------------------");
            Console.WriteLine();

            // Only this class's own methods are listed here; those of nested classes print in the
            // recursive calls below.
            foreach (var method in klass.Methods)
            {
                Console.WriteLine("      Method: {0} => McCabe: {1}, Invocations: {2}, MaxDepth: {3}", method.Prototype, method.Complexity, method.Invocations, method.MaxDepth);
            }

            Console.WriteLine();
            Console.WriteLine();

            foreach (var child in klass.Children.Values)
            {
                PrintClassResult(child, className);
            }
        }
    }
}

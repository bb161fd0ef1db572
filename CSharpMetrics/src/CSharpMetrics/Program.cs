/*
 * Command-line entry point. Each argument is read as a file path, then analyzed and printed in
 * turn. A missing file prints its exception message and the loop moves on; any other exception
 * ends the run.
 */
using System;
using CSharpMetrics;
using ICSharpCode.NRefactory.CSharp;
using System.IO;
using CSharpMetrics.Visitors;
using CSharpMetrics.Scopes;

namespace CSharpMetrics
{
    class Program
    {
        static void Main(string[] args)
        {
            var analyzer = new Analyzer();
            var writer = new ResultsWriter();

            foreach (var path in args)
            {
                try
                {
                    var file = analyzer.Analyze(path);
                    writer.Write(file);
                }
                catch (FileNotFoundException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}

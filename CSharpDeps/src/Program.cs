/*
 * Entry point: each command-line argument is analysed as a solution path and printed. A null
 * result from Analyze is skipped, so one failing argument does not stop the others.
 */
using System;

namespace CSharpDeps
{
    class Program
    {
        static void Main(string[] args)
        {
            var analyzer = new Analyzer();
            var writer = new ResultsWriter();

            foreach (var arg in args)
            {
                try
                {
                    var solution = analyzer.Analyze(arg);
                    if (solution != null)
                        writer.Write(solution);
                }
                catch (System.IO.FileNotFoundException e)
                {
                    Console.WriteLine(e.Message);
                    throw;
                }
            }
        }
    }
}

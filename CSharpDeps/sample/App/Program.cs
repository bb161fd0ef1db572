/*
 * Prints a greeting from Lib's Greeter through the IGreeter interface, then one from a subclass
 * that passes "HI" to its base constructor, and that subclass's Prefix length.
 */
using System;
using Lib;

namespace App
{
    class LoudGreeter : Greeter
    {
        public LoudGreeter() : base("HI") { }
    }

    class Program
    {
        static void Main(string[] args)
        {
            IGreeter greeter = new Greeter("Hello");
            Console.WriteLine(greeter.Greet("world"));
            var loud = new LoudGreeter();
            Console.WriteLine(loud.Greet("you", 2));
            Console.WriteLine(loud.Prefix.Length);
        }
    }
}

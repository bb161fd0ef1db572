/*
 * Holds one method's dependency data: ClassName is its declaring class, and In and Out keep
 * distinct class names counted by FanIn and FanOut.
 */
using System.Collections.Generic;


namespace PrineNix.SCMImporter.Commands.Deps.State
{
    class Method
    {
        public string ClassName;
        public string Name;
        public HashSet<string> In = new HashSet<string>();
        public HashSet<string> Out = new HashSet<string>();
        public float Cohesion { get; set; }

        public int FanIn => In.Count;

        public int FanOut => Out.Count;
    }
}

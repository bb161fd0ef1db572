/*
 * Holds one class's dependency data: In and Out keep distinct related class names, and FanIn and
 * FanOut are their counts.
 */
using System.Collections.Generic;


namespace PrineNix.SCMImporter.Commands.Deps.State
{
    class Class
    {
        public string Name;
        public HashSet<string> In = new HashSet<string>();
        public HashSet<string> Out = new HashSet<string>();
        public float Cohesion { get; set; }

        public int FanIn => In.Count;

        public int FanOut => Out.Count;
    }
}

/*
 * Groups the version IDs of one tracked file with the classes and methods seen in it. FanIn and
 * FanOut sum over its classes.
 */
using System.Collections.Generic;
using System.Linq;


namespace PrineNix.SCMImporter.Commands.Deps.State
{
    class File
    {
        public List<int> VersionIDs = new List<int>();

        public HashSet<Class> Classes = new HashSet<Class>();
        public HashSet<Method> Methods = new HashSet<Method>();

        public int FanIn => Classes.Sum(c => c.FanIn);

        public int FanOut => Classes.Sum(c => c.FanOut);

        public float Cohesion { get; set; }
    }
}

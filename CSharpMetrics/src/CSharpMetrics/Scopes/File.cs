/*
 * Root of the result tree for one source file, holding its line, comment-line and import counts
 * plus its namespaces keyed by full name. Class, method, complexity and invocation totals are
 * summed over the namespaces on each read.
 */
using System.Collections.Generic;
using System.Linq;

namespace CSharpMetrics.Scopes
{
    /// <summary>
    /// The File Scope object - a representation of a file as an object
    /// </summary>
    public class File
    {
        public string Name { get; set; }
        public int LOC { get; set; }
        public int CLOC { get; set; }
        public int NrImports { get; set; }

        protected Dictionary<string, Namespace> namespaces = new Dictionary<string,Namespace>();

        public Dictionary<string, Namespace> Namespaces 
        {
            get { return namespaces; }
        }

        /// <summary>
        /// Counts only the classes each namespace holds directly; nested classes sit in each
        /// class's Children and are left out, and the sums below work the same way.
        /// </summary>
        public int NrClasses
        {
            get
            {
                return this.Namespaces.Values.Sum(ns => ns.NrClasses);
            }
        }

        public int NrMethods
        {
            get
            {
                return this.Namespaces.Values.Sum(ns => ns.Classes.Values.Sum(c => c.NrMethods));
            }
        }

        public int Complexity
        {
            get
            {
                return this.Namespaces.Values.Sum(ns => ns.Classes.Values.Sum(c => c.Complexity));
            }
        }

        public int Invocations
        {
            get
            {
                return this.Namespaces.Values.Sum(ns => ns.Classes.Values.Sum(c => c.Invocations));
            }
        }

        public File(string name)
        {
            this.Name = name;
            // Starting value only; FileVisitor overwrites LOC and CLOC with its own counts after
            // the walk.
            this.LOC = 1;
            this.CLOC = 0;
            this.NrImports = 0;
        }

        /// <summary>
        /// A second block for the same namespace name in one file has its classes merged into the
        /// first rather than replacing it.
        /// </summary>
        public void AddNamespace(Namespace ns)
        {
            if (this.Namespaces.ContainsKey(ns.FullName))
            {
                this.Namespaces[ns.FullName].MergeNamespace(ns);
            }
            else
            {
                this.Namespaces[ns.FullName] = ns;
            }
        }
    }
}

/*
 * Holds the measured data for one class or struct: its namespace, optional enclosing class, field
 * count, methods and nested classes keyed by simple name. Totals such as complexity and
 * invocations are summed from the methods on each read. Declarations sharing a name are folded
 * into one entry through AddChild and MergeClass.
 */
using System.Collections.Generic;
using System.Linq;

namespace CSharpMetrics.Scopes
{
    /// <summary>
    /// Class Scope object
    /// </summary>
    public class Class
    {
        public Namespace Namespace { get; private set; }
        public Class Parent { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Combines the namespace name with this class's own name only, with no parent prefix. Test
        /// in CSharpMetrics gives CSharpMetrics.Test, and Test in the global namespace gives just
        /// Test.
        /// </summary>
        public string FullName
        {
            get
            {
                return (!this.Namespace.IsGlobal())
                    ? string.Format("{0}.{1}", this.Namespace.FullName, this.Name)
                    : this.Name;
            }
        }

        public int NrFields { get; set; }
        public int NrMethods { 
            get
            {
                return Methods.Count;
            }
        }
        /// <summary>
        /// Each method starts at complexity 1, so two methods without branches sum to 2.
        /// </summary>
        public int Complexity
        {
            get
            {
                return Methods.Sum(m => m.Complexity);
            }
        }

        public int Invocations
        {
            get
            {
                return Methods.Sum(m => m.Invocations);
            }
        }
        public int LOC { get; set; }
        public int CLOC { get; set; }

        protected Dictionary<string, Class> children = new Dictionary<string, Class>();
        protected List<Method> methods = new List<Method>();
        
        public Dictionary<string, Class> Children 
        {
            get { return children; }
        }
        public List<Method> Methods
        {
            get { return methods; }
        }

        public Class(Namespace ns, Class parent, string name)
        {
            this.Namespace = ns;
            this.Parent = parent;
            this.Name = name;
        }

        public void AddChild(Class child)
        {
            if (this.Children.ContainsKey(child.Name))
            {
                this.Children[child.Name].MergeClass(child);
            }
            else
            {
                this.Children[child.Name] = child;
            }
        }

        /// <summary>
        /// Folds a same-named declaration into this one: nested classes merge recursively by name,
        /// field counts add, and the other's methods are appended after this class's own.
        /// </summary>
        public void MergeClass(Class other)
        {
            foreach (var child in other.Children.Values)
            {
                this.AddChild(child);
            }

            this.NrFields += other.NrFields;
            this.Methods.AddRange(other.Methods);
        }

        public void AddMethod(Method method)
        {
            this.Methods.Add(method);
        }
    }
}

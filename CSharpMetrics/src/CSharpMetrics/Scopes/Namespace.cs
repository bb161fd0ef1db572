/*
 * Groups the top-level classes found in one namespace, keyed by simple class name. A class
 * arriving under an existing name is merged into the stored one instead of replacing it.
 */
using System.Collections.Generic;

namespace CSharpMetrics.Scopes
{
    /// <summary>
    /// The Namespace scope object
    /// </summary>
    public class Namespace
    {
        public string FullName { get; private set; }
        
        protected Dictionary<string, Class> classes = new Dictionary<string, Class>();

        public Dictionary<string, Class> Classes
        {
            get { return classes; }
        }

        public int NrClasses
        {
            get
            {
                return Classes.Count;
            }
        }

        public Namespace(string fullName)
        {
            this.FullName = fullName;
        }

        public void AddClass(Class klass)
        {
            if (this.Classes.ContainsKey(klass.Name))
            {
                this.Classes[klass.Name].MergeClass(klass);
            }
            else
            {
                this.Classes[klass.Name] = klass;
            }
        }

        /// <summary>
        /// Each class of the other namespace goes through AddClass, so same-named classes in both
        /// merge and the rest are added by reference.
        /// </summary>
        public void MergeNamespace(Namespace ns)
        {
            foreach (var klass in ns.Classes.Values)
            {
                this.AddClass(klass);
            }
        }

        /// <summary>
        /// Returns if the Namespace is a fake $global namespace or not.
        /// </summary>
        public virtual bool IsGlobal()
        {
            return false;
        }
    }
}

using System.Collections.Generic;

namespace CSharpDeps.Scopes
{
    /// <summary>
    /// A namespace of one file with its top-level classes, keyed by simple name.
    /// </summary>
    public class Namespace
    {
        public string FullName { get; private set; }

        public Dictionary<string, Class> Classes
        {
            get { return classes; }
        }

        protected Dictionary<string, Class> classes = new Dictionary<string, Class>();

        public Namespace(string fullName)
        {
            FullName = fullName;
        }

        /// <summary>
        /// A same-named class, such as another part of a partial class, is merged into the first.
        /// </summary>
        public void AddClass(Class klass)
        {
            if (Classes.ContainsKey(klass.Name))
            {
                Classes[klass.Name].MergeClass(klass);
            }
            else
            {
                Classes[klass.Name] = klass;
            }
        }

        public void MergeNamespace(Namespace ns)
        {
            foreach (var klass in ns.Classes.Values)
            {
                AddClass(klass);
            }
        }

        public virtual bool IsGlobal()
        {
            return false;
        }
    }
}

/*
 * Holds one source file's namespaces, keyed by full name. Adding a namespace whose name is already
 * present merges it into the stored entry through MergeNamespace, instead of replacing that entry.
 */
using System.Collections.Generic;

namespace CSharpDeps.Scopes
{
    public class File
    {
        public string Path { get; set; }

        public Dictionary<string, Namespace> Namespaces
        {
            get { return namespaces; }
        }

        protected Dictionary<string, Namespace> namespaces = new Dictionary<string,Namespace>();

        public File(string path)
        {
            Path = path;
        }

        public void AddNamespace(Namespace ns)
        {
            if (Namespaces.ContainsKey(ns.FullName))
            {
                Namespaces[ns.FullName].MergeNamespace(ns);
            }
            else
            {
                Namespaces[ns.FullName] = ns;
            }
        }
    }
}

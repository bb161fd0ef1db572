/*
 * Describes one member that a method accesses: its declaring class, its name and how often it is
 * accessed.
 */
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpDeps.Scopes
{
    public class AccessedMember
    {
        public ClassReference Class { get; set; }
        public string Name { get; set; }
        public int Accesses { get; set; }
        /// <summary>
        /// Trim removes the leading dot when Class.FullName is empty.
        /// </summary>
        public string FullName { get { return string.Format("{0}.{1}", Class.FullName, Name).Trim(new char[] { '.' }); } }
    }
}

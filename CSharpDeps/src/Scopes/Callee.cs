/*
 * Describes one method invoked from another: its declaring class, its name with a parameter
 * suffix, and its call count.
 */
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpDeps.Scopes
{
    public class Callee
    {
        public ClassReference Class { get; set; }
        public string Name { get; set; }
        public int Invocations { get; set; }
        /// <summary>
        /// Trimming dots keeps the name from starting with a dot when Class.FullName is empty.
        /// </summary>
        public string FullName { get { return string.Format("{0}.{1}", Class.FullName, Name).Trim(new char[] { '.' });}}
    }
}

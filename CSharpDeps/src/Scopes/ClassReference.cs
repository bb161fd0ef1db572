/*
 * A name-only reference to a type, joined into a dotted FullName.
 */
using System;

namespace CSharpDeps.Scopes
{
    public class ClassReference
    {
        public Class.Types Type { get; set; }
        public string Namespace { get; set; }
        public string Name { get; set; }
        public string FullName
        {
            get
            {
                // The trim turns namespace "" with name "Foo" into "Foo", not ".Foo".
                return string.Format("{0}.{1}", Namespace, Name).Trim(new char[] { '.' });
            }
        }
    }
}

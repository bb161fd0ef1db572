/*
 * Name and type reference of a field or property, filled in by Class.AddProperty.
 */
namespace CSharpDeps.Scopes
{
    public class Property
    {
        public string Name { get; set; }
        public ClassReference Type { get; set; }
    }
}

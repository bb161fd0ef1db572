/*
 * Models one declared type: its kind, its namespace, an optional enclosing class, nested classes
 * by name, methods, properties, and references to its base class and interfaces. The visitors
 * create a Class for each type declaration, fill it through the internal Add and Set methods, and
 * then hand it to a parent Class or namespace. There a class with the same name is merged into the
 * existing one instead of replacing it, so partial declarations end up as one entry.
 */
using System.Collections.Generic;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpDeps.Scopes
{
    public class Class
    {
        public enum Types : int { Class, Struct, Interface, Enum };

        public Types Type { get; set; }

        public Namespace Namespace { get; private set; }

        public Dictionary<string, Class> Children
        {
            get { return children; }
        }

        public List<Method> Methods
        {
            get { return methods; }
        }

        public List<Property> Properties
        {
            get { return properties; }
        }

        public ClassReference Inherits { get; set; }
        
        public List<ClassReference> Implements
        {
            get { return implements; }
        }

        public Class Parent { get; private set; }

        public string Name { get; private set; }

        public string FullName
        {
            get
            {
                // Example: Name "Foo" in namespace "A.B" gives "A.B.Foo", and in the global
                // namespace just "Foo". Parent is not used, so a nested class gets no
                // enclosing-class prefix.
                return this.Namespace.IsGlobal() ? Name : string.Format("{0}.{1}", this.Namespace.FullName, Name);
            }
        }

        protected Dictionary<string, Class> children = new Dictionary<string,Class>();
        protected List<Method> methods = new List<Method>();
        protected List<Property> properties = new List<Property>();
        public List<ClassReference> implements = new List<ClassReference>();

        public Class(Types type, Namespace ns, Class parent, string name)
        {
            Type = type;
            this.Namespace = ns;
            Parent = parent;
            Name = name;
        }

        /// <summary>
        /// Keys are simple names, so a second declaration with the same name is folded into the
        /// first, and the first object stays in the tree.
        /// </summary>
        public void AddChild(Class child)
        {
            if (Children.ContainsKey(child.Name))
            {
                Children[child.Name].MergeClass(child);
            }
            else
            {
                Children[child.Name] = child;
            }
        }

        /// <summary>
        /// Only nested classes and methods are taken over. The properties, interfaces and base
        /// class of other are dropped, and methods are appended with no duplicate check.
        /// </summary>
        public void MergeClass(Class other)
        {
            foreach (var klass in other.Children.Values)
            {
                AddChild(klass);
            }
            Methods.AddRange(other.Methods);
        }

        internal void AddMethod(Method method)
        {
            Methods.Add(method);
        }

        /// <summary>
        /// Fields and properties both end up here as Property entries, typed by the member's return
        /// type.
        /// </summary>
        internal void AddProperty(MemberResolveResult property)
        {
            properties.Add(new Property()
            {
                Name = property.Member.Name,
                Type = new ClassReference()
                {
                    Namespace = property.Member.ReturnType.Namespace,
                    Name = property.Member.ReturnType.Name,
                    Type = TranslateKind(property.Member.ReturnType.Kind)
                }
            });
        }

        internal void SetInherits(IType type)
        {
            // Each call overwrites the previous value, so if several non-interface base types are
            // listed, the last one wins.
            Inherits = new ClassReference() { Type = TranslateKind(type.Kind), Namespace = type.Namespace, Name = type.Name };
        }

        internal void AddImplements(IType type)
        {
            implements.Add(new ClassReference() { Type = TranslateKind(type.Kind), Namespace = type.Namespace, Name = type.Name });
        }

        /// <summary>
        /// Any kind other than the four modelled here, such as a delegate or an unknown type, is
        /// reported as Class.
        /// </summary>
        public static Types TranslateKind(TypeKind type)
        {
            switch (type)
            {
                case TypeKind.Class:
                    return Types.Class;
                case TypeKind.Struct:
                    return Types.Struct;
                case TypeKind.Enum:
                    return Types.Enum;
                case TypeKind.Interface:
                    return Types.Interface;
                default:
                    return Types.Class;
            }
        }
    }
}

/*
 * Collects, for one method of a class, the methods it invokes and the members it accesses, each
 * counted by occurrence. AddInvocation and AddMemberAccess receive resolve results. A repeat of a
 * key already seen increments that entry's count instead of adding another entry. Invocation keys
 * add a parameter and type-parameter suffix built by ParameterInfo, so overloads stay apart, while
 * access keys are the bare member full name. GetClass turns the declaring type of each target into
 * a ClassReference, with a placeholder when no type definition is available.
 */
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem.Implementation;

namespace CSharpDeps.Scopes
{
    public class Method
    {
        protected Dictionary<string, Callee> invocations = new Dictionary<string, Callee>();
        protected Dictionary<string, AccessedMember> accesses = new Dictionary<string, AccessedMember>();

        public Method(Class klass, string name)
        {
            Class = klass;
            Name = name;
        }

        public Class Class { get; private set; }
        public string Name { get; private set; }
        public Namespace Namespace { get { return Class.Namespace; } }
        public string FullName { get { return string.Format("{0}.{1}", Class.FullName, Name); } }

        // Key: member signature, Value: member reference.
        public Dictionary<string, Callee> Invocations { get { return invocations; } }

        // Key: member signature, Value: member reference.
        public Dictionary<string, AccessedMember> MemberAccesses { get { return accesses; } }

        internal void AddInvocation(InvocationResolveResult invocation)
        {
            var invokedMethod = invocation.Member as DefaultResolvedMethod;
            var invokedSpecializedMethod = invocation.Member as SpecializedMethod;
            // Any other member kind is ignored, leaving both dictionaries unchanged.
            if (invokedMethod == null && invokedSpecializedMethod == null) return;

            string parameterInfo = invokedMethod != null
                ? ParameterInfo(invokedMethod)
                : ParameterInfo(invokedSpecializedMethod);

            // Example: N.Foo.Bar taking one int gives the key N.Foo.Bar(System.Int32) and the
            // stored Name Bar(System.Int32), so Bar(string) gets its own entry.
            string signature = string.Format("{0}{1}", invocation.Member.FullName, parameterInfo);
            if (invocations.ContainsKey(signature))
            {
                // Update the invocations count.
                invocations[signature].Invocations++;
                return;
            }

            // Add a new entry.
            invocations[signature] = new Callee
            {
                Class = GetClass(invocation.Member),
                Name = string.Format("{0}{1}", invocation.Member.Name, parameterInfo),
                Invocations = 1
            };
        }

        public static string ParameterInfo(DefaultResolvedMethod method)
        {
            return ParameterInfo(method.Parameters, method.TypeParameters);
        }

        public static string ParameterInfo(SpecializedMethod method)
        {
            return ParameterInfo(method.Parameters, method.TypeParameters);
        }

        /// <summary>
        /// Joins parameter type full names with commas and prefixes type parameters in angle
        /// brackets when there are any; Swap&lt;T&gt;(T a, T b) yields &lt;T&gt;(T, T), and a
        /// parameterless non-generic method yields ().
        /// </summary>
        public static string ParameterInfo(IList<IParameter> parameters, IList<ITypeParameter> types)
        {
            string parameterTypes = string.Join(", ", parameters.Select(p => p.Type.FullName));
            if (types.Count > 0)
            {
                string typeParameters = string.Join(", ", types.Select(p => p.FullName));
                return string.Format("<{0}>({1})", typeParameters, parameterTypes);
            }
            else
            {
                return string.Format("({0})", parameterTypes);
            }
        }

        internal void AddMemberAccess(MemberResolveResult member)
        {
            string fullName = member.Member.FullName;
            // Keys carry no parameter info here, so every access to the same member full name
            // shares one entry.
            if (accesses.ContainsKey(fullName))
            {
                // Update the access count.
                accesses[fullName].Accesses++;
                return;
            }

            // Add a new entry.
            accesses[fullName] = new AccessedMember
            {
                Class = GetClass(member.Member),
                Name = member.Member.Name,
                Accesses = 1
            };
        }

        /// <summary>
        /// The namespace always comes from the member itself, while the name and kind come from its
        /// declaring type definition when one exists.
        /// </summary>
        internal ClassReference GetClass(IMember member)
        {
            if (member.DeclaringTypeDefinition != null)
            {
                return new ClassReference
                {
                    Namespace = member.Namespace,
                    Name = member.DeclaringTypeDefinition.Name,
                    Type = Class.TranslateKind(member.DeclaringTypeDefinition.Kind)
                };
            }
            else
            {
                // Placeholder used when the member has no declaring type definition: class kind,
                // name ?, empty namespace.
                return new ClassReference
                {
                    Namespace = "",
                    Name = "?",
                    Type = Class.Types.Class
                };
            }
        }
    }
}

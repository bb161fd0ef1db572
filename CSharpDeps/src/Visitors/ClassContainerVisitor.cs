/*
 * Base for visitors that meet type declarations. It maps a declaration's class kind to Class.Types
 * and records the declaration's base types on a Class. Each base type is resolved: interfaces go
 * to the implements list, and every other kind replaces Inherits.
 */
using System;
using CSharpDeps.Scopes;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.TypeSystem;

namespace CSharpDeps.Visitors
{
    class ClassContainerVisitor : Visitor
    {
        public ClassContainerVisitor(CSharpAstResolver resolver)
            : base(resolver)
        {
            // The base constructor has already stored the resolver; this sets the same field
            // again.
            this.Resolver = resolver;
        }

        protected void DecorateClass(Class klass, TypeDeclaration typeDeclaration)
        {
            foreach (var baseType in typeDeclaration.BaseTypes)
            {
                var typeRef = this.Resolver.Resolve(baseType);
                if (typeRef != null)
                {
                    if (typeRef.Type.Kind == TypeKind.Interface)
                    {
                        klass.AddImplements(typeRef.Type);
                    }
                    else
                    {
                        klass.SetInherits(typeRef.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Same mapping as Class.TranslateKind, but from declaration syntax. Any other value falls
        /// back to Class.
        /// </summary>
        protected static Class.Types TranslateType(ClassType type)
        {
            switch (type)
            {
                case ClassType.Class:
                    return Class.Types.Class;
                case ClassType.Struct:
                    return Class.Types.Struct;
                case ClassType.Enum:
                    return Class.Types.Enum;
                case ClassType.Interface:
                    return Class.Types.Interface;
                default:
                    return Class.Types.Class;
            }
        }
    }
}

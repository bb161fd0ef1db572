/*
 * A namespace with an empty name that reports itself as the global one.
 */
namespace CSharpDeps.Scopes
{
    internal class GlobalNamespace: Namespace
    {
        public GlobalNamespace()
            : base(string.Empty) {}

        public override bool IsGlobal()
        {
            return true;
        }
    }
}

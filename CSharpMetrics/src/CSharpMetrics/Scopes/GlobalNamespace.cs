namespace CSharpMetrics.Scopes
{
    /// <summary>
    /// The Fake Global Namespace scope object, used for declaration of Classes without the namespace declaration
    /// </summary>
    class GlobalNamespace : Namespace
    {
        /// <summary>
        /// "$global" is not a valid C# namespace name, so it cannot clash with a declared one.
        /// </summary>
        public GlobalNamespace() : base("$global") { }

        public override bool IsGlobal()
        {
            return true;
        }
    }
}

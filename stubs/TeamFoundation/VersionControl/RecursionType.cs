// Stand-in for the TFS client's RecursionType: the item alone, or it and all below it.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType
    {
        None,
        Full
    }
}

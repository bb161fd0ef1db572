// Stand-in for the TFS client's DeletedState.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum DeletedState
    {
        Any,
        Deleted,
        NonDeleted
    }
}

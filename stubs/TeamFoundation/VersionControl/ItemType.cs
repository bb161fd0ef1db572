// Stand-in for the TFS client's ItemType.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum ItemType
    {
        Any,
        Folder,
        File
    }
}

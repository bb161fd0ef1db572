// Stand-in for the TFS client's ChangesetVersionSpec: a changeset number; 0 stands before the first.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class ChangesetVersionSpec : VersionSpec
    {
        public int ChangesetId { get; private set; }

        public ChangesetVersionSpec(int changesetId)
        {
            ChangesetId = changesetId;
        }
    }
}

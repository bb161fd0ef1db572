// Stand-in for the TFS client's Change: one item changed by a changeset.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Change
    {
        public Item Item { get; private set; }
        public ChangeType ChangeType { get; private set; }

        internal Change(Item item, ChangeType changeType)
        {
            Item = item;
            ChangeType = changeType;
        }
    }
}

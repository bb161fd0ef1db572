// Stand-in for the TFS client's ItemSet: the items GetItems found.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class ItemSet
    {
        public Item[] Items { get; private set; }

        internal ItemSet(Item[] items)
        {
            Items = items;
        }
    }
}

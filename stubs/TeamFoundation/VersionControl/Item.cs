// Stand-in for the TFS client's Item: a server path as of a changeset, with its content.
using System.IO;
using System.Text;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Item
    {
        private readonly string content;

        public string ServerItem { get; private set; }
        public ItemType ItemType { get; private set; }
        public int ChangesetId { get; private set; }

        internal Item(string serverItem, ItemType itemType, int changesetId, string content)
        {
            ServerItem = serverItem;
            ItemType = itemType;
            ChangesetId = changesetId;
            this.content = content;
        }

        /// <summary>
        /// The content as of the item's changeset; null where there is none (a delete, a folder).
        /// </summary>
        public Stream DownloadFile()
        {
            return content == null ? null : new MemoryStream(Encoding.UTF8.GetBytes(content));
        }
    }
}

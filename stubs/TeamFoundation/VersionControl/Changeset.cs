// Stand-in for the TFS client's Changeset, read from a <changeset> element of the collection file.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Changeset
    {
        public int ChangesetId { get; private set; }
        public string Committer { get; private set; }
        public DateTime CreationDate { get; private set; }
        public string Comment { get; private set; }
        public Change[] Changes { get; private set; }

        /// <summary>
        /// A change element: &lt;change type="Add" item="File" path="$/a.cs"&gt;content&lt;/change&gt;;
        /// adds and edits of files carry the content, the rest none.
        /// </summary>
        internal Changeset(XElement changeset)
        {
            ChangesetId = (int)changeset.Attribute("id");
            Committer = (string)changeset.Attribute("committer");
            CreationDate = ((DateTime)changeset.Attribute("date")).ToUniversalTime();
            Comment = (string)changeset.Attribute("comment");
            Changes = changeset.Elements("change").Select(c =>
            {
                var type = (ChangeType)Enum.Parse(typeof(ChangeType), (string)c.Attribute("type"));
                var itemType = (ItemType)Enum.Parse(typeof(ItemType), (string)c.Attribute("item") ?? "File");
                // Only file adds and edits keep content, so other items download as null; the flag
                // test also keeps it for a combined type such as "Add, Merge".
                var hasContent = itemType == ItemType.File && (type & (ChangeType.Add | ChangeType.Edit)) != 0;
                return new Change(new Item((string)c.Attribute("path"), itemType, ChangesetId, hasContent ? c.Value : null), type);
            }).ToArray();
        }

        internal Changeset(Changeset changeset, Change[] changes)
        {
            ChangesetId = changeset.ChangesetId;
            Committer = changeset.Committer;
            CreationDate = changeset.CreationDate;
            Comment = changeset.Comment;
            Changes = changes;
        }
    }
}

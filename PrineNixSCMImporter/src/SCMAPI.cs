/*
 * Defines the plain data passed between SCM back ends and their callers. A ChangeSet holds an id,
 * date, committer, comment and a list of Changes, each pairing an Item with a ChangeType. An Item
 * carries its type, server path and an optional content stream. Date converts between DateTime and
 * whole Unix seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PrineNix.SCMImporter
{
	public class ChangeSet
	{
		public int ChangesetId { get; private set; }
		public DateTime CreationDate { get; private set; }
		public String Committer { get; private set; }
		public String Comment { get; private set; }
		public List<Change> Changes { get; private set; }

		public ChangeSet(int id,
						 DateTime creation_date,
						 string committer,
						 string comment,
						 List<Change> changes)
		{
			this.ChangesetId = id;
			this.CreationDate = creation_date;
			this.Committer = committer;
			this.Comment = comment;
			this.Changes = changes;			
		}

		public enum ChangeType
		{
			/// <summary>
			/// The values are distinct bits rather than a running sequence.
			/// </summary>
			None = 1, Add = 2, Edit = 4, Delete = 32
		}

		public class Change
		{
			public Item Item { get; private set; }
			public ChangeType ChangeType { get; private set; }

			public Change(Item item, ChangeType changeType)
			{
				this.Item = item;
				this.ChangeType = changeType;
			}
		}
	}

	public class Item
	{
		public enum ItemType
		{
			/// <summary>
			/// Any serves as a wildcard filter in GetItems rather than as the type of a real item.
			/// </summary>
			Any, File, Folder, None
		}

		public ItemType itemType { get; private set; }
		public string ServerItem { get; private set; }
		public Stream fileStream { get; private set; }

		public Item(ItemType itemType, string ServerItem, Stream fileStream) {
			this.itemType = itemType;
			this.ServerItem = ServerItem;
			this.fileStream = fileStream;
		}
	}

	class Date
	{
		public static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// The int cast drops fractional seconds, truncating toward zero.
		/// </summary>
		public static int ToUnix(DateTime date) {
			return (int) (date - epoch).TotalSeconds;
		}

		public static DateTime FromUnix(int timestamp) {
			return epoch.AddSeconds(timestamp);
		}
	}
}

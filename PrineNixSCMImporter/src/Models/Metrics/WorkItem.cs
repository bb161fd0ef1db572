/*
 * Stores one work item per ID with its author, creation date, title, description, state, reason
 * and type. The key is not auto-incremented, so the caller supplies the ID.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models.Metrics {
	[Table("D_JK2013051501")]
	class WorkItem {
		[PrimaryKey]
		public int ID { get; set; }

		[Text]
		public string Author { get; set; }

		public DateTime CreationDate { get; set; }

		[Text]
		public string Title { get; set; }

		[Text]
		public string Description { get; set; }

		[Text]
		public string State { get; set; }

		[Text]
		public string Reason { get; set; }

		[Text]
		public string Type { get; set; }
	}
}

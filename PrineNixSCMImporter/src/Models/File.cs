/*
 * Records each tracked path once, with a Valid or Obsolete type and a time. The ID is assigned
 * automatically.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models {
	[Table("Files")]
	class File {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Text, Unique]
		public string Path { get; set; }

		public Types Type { get; set; }

		public DateTime Time { get; set; }

		public enum Types {
			Valid,
			Obsolete
		}
	}
}

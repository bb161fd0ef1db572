/*
 * Stores one row per version of a file, declared to be deleted with that file. CalculateMetrics
 * uses Name as the entry in the file's zip archive and selects versions by the indexed File
 * column.
 */
using System;

namespace PrineNix.SCMImporter.Models {
	[SQLite.Table("Versions")]
	class Version {

		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int ID { get; set; }

		[SQLite.Indexed, SQLite.ForeignKey(typeof(File), OnDelete = "cascade")]
		public int File { get; set; }

		[SQLite.Text]
		public string Name { get; set; }

		public DateTime Time { get; set; }
	}
}

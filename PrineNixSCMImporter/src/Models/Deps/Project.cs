/*
 * Stores one project path per row, tied to its solution and declared to be deleted with it. Path
 * is indexed.
 */
using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
	[Table("D_TFS_Deps_Projects")]
	class Project {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

        [ForeignKey(typeof(Solution), OnDelete = "cascade")]
		public int Solution { get; set; } // the solution the project is in

        [Text, Indexed]
		public string Path { get; set; }
	}
}

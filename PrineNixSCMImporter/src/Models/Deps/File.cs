using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
	/// <summary>
	/// A source file as referenced from a project; TFSFile is nullable, so the file need not match
	/// a row in Files.
	/// </summary>
	[Table("D_TFS_Deps_Files")]
	class File {
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[ForeignKey(typeof(PrineNix.SCMImporter.Models.File), OnDelete = "cascade")]
		public int? TFSFile { get; set; }

		[ForeignKey(typeof(Solution), OnDelete = "cascade"), Indexed]
		public int Solution { get; set; } // solution in which the file was used (where the change in the dependencies occured)

		[ForeignKey(typeof(Project), OnDelete = "cascade"), Indexed]
		public int Project { get; set; } // project in which the file was used (where the change in the dependencies occured)

		[Text, Indexed]
		public string Path { get; set; }
	}
}

using SQLite;

namespace PrineNix.SCMImporter.Models.Size {
	/// <summary>
	/// Size and complexity figures of one file version, keyed by the version ID.
	/// </summary>
	[Table("M_SS2007010201")]
	class File {
		[PrimaryKey, ForeignKey(typeof(Version), OnDelete = "cascade")]
		public int ID { get; set; }

		public int MOD { get; set; }
		public int MTD { get; set; }
		public int LOC { get; set; }
		public int MCB { get; set; }
		public int INV { get; set; }
		public int COM { get; set; }
		public int IDEP { get; set; }
		public int IF4 { get; set; }
		public int IF4c { get; set; }
		public int IF4v { get; set; }
	}
}

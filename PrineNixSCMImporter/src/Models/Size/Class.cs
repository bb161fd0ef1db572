using SQLite;

namespace PrineNix.SCMImporter.Models.Size {
	/// <summary>
	/// Figures of one class of a file version; the classes of a version share its ID and are told
	/// apart by Module.
	/// </summary>
	[Table("D_SS2007010201_1")]
	class Class {
		[Indexed, ForeignKey(typeof(Version), OnDelete = "cascade")]
		public int ID { get; set; }

		[Text]
		public string Module { get; set; }

		public int LOC { get; set; }
		public int MTD { get; set; }
		public int PROP { get; set; }
		public int MCB { get; set; }
		public int INV { get; set; }
		public int COM { get; set; }
		public int WMC1 { get; set; }
		public int WMCv { get; set; }
		public int DIT { get; set; }
		public int NOC { get; set; }
		public int CBO { get; set; }
		public int FIv { get; set; }
		public int FIc { get; set; }
		public int FI { get; set; }
		public int FOv { get; set; }
		public int FOc { get; set; }
		public int FO { get; set; }
		public int IF4v { get; set; }
		public int IF4c { get; set; }
		public int IF4 { get; set; }
	}
}

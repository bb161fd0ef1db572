using SQLite;

namespace PrineNix.SCMImporter.Models.Size {
	/// <summary>
	/// Figures of one method of a file version, under its class's Module.
	/// </summary>
	[Table("D_SS2007010201_2")]
	class Method {
		[Indexed, ForeignKey(typeof(Version), OnDelete = "cascade")]
		public int ID { get; set; }

		[Text]
		public string Module { get; set; }

		[Text]
		public string Prototype { get; set; }

		public int SSIZE { get; set; }
		public int LOC { get; set; }
		public int MCB { get; set; }
		public int COM { get; set; }
		public int INV { get; set; }
		public int STC { get; set; }
	}
}

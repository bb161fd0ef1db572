using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
	/// <summary>
	/// Fan-in, fan-out and cohesion of a class at an analyzed changeset.
	/// </summary>
	[Table("D_TFS_Deps_ClassMetrics")]
	class ClassMetric {
		[Indexed]
		public int Version { get; set; } // the changeset

		[Text]
		public string Class { get; set; }

		public int FI { get; set; }
		public int FO { get; set; }
		public float Cohesion { get; set; }
	}
}

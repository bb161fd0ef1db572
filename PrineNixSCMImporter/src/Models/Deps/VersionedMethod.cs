using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
	/// <summary>
	/// Fan-in, fan-out and cohesion of a method found in a file version, keyed by the version ID.
	/// </summary>
	[Table("D_TFS_Deps_VersionedMethods")]
	class VersionedMethod {
		[Indexed, ForeignKey(typeof(Version), OnDelete = "cascade")]
		public int ID { get; set; }

		public int FI { get; set; }
		public int FO { get; set; }
		public float Cohesion { get; set; }
	}
}

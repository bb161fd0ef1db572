/*
 * Stores a changelog number under a caller-chosen integer ID, one row per ID.
 */
using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
	[Table("D_TFS_Deps_State")]
	class State {
        [PrimaryKey, Unique]
        public int ID { get; set; }

        public int Changelog { get; set; }
    }
}

/*
 * Holds one row per solution path; the Unique attribute rejects a second row with the same path.
 */
using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
    [Table("D_TFS_Deps_Solutions")]
    class Solution {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Text, Unique]
        public string Path { get; set; }
    }
}

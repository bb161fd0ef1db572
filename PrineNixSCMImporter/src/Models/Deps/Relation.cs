using System;
using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
    /// <summary>
    /// A caller-to-callee edge per revision; Delta and Count describe how many such references
    /// exist at that revision.
    /// </summary>
    [Table("D_TFS_Deps_Relations")]
    class Relation {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int Revision { get; set; }

        public int Delta { get; set; }

        public int Count { get; set; }

        [ForeignKey(typeof(Member), OnDelete = "cascade")]
        public int Caller { get; set; }

        [ForeignKey(typeof(Member), OnDelete = "cascade")]
        public int Callee { get; set; }

        public Types Type { get; set; }

        [ForeignKey(typeof(Solution), OnDelete = "cascade")]
        public int Solution { get; set; } // solution in which the file was used (where the change in the dependencies occured)

        [ForeignKey(typeof(Project), OnDelete = "cascade")]
        public int Project { get; set; } // project in which the file was used (where the change in the dependencies occured)
		
		/// <summary>
		/// Not a column property, so sqlite-net does not store it; new instances always start true.
		/// </summary>
		public bool Touched = true;

        public enum Types {
            Call, // member called another member
            Construct, // member was constructed by another member
            Access, // member was accessed by another member
            Inherits, // member was inherited by another member
            Implements, // memger was implemented by another member
            IsA // member was used as a type by another member
        }

        
    }
}

/*
 * Describes one code member in D_TFS_Deps_Members: its namespace, class, optional name and kind.
 * It also links the file it belongs to and the solution where it was used, and both links are
 * declared to cascade on delete.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models.Deps {
    [Table("D_TFS_Deps_Members")]
    class Member {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [ForeignKey(typeof(File), OnDelete = "cascade")]
        public int? File { get; set; }

        [Text]
        public string Namespace { get; set; }
        [Text]
        public string Class { get; set; }
        [Text] // null for class members
        public string Name { get; set; }
        [ForeignKey(typeof(Solution), OnDelete = "cascade")]
        public int Solution { get; set; } // solution in which the file was used (where the change in the dependencies occured)

        /// <summary>
        /// Joins the three parts with dots and trims dots at either end. Namespace "A", Class "B"
        /// and no Name give "A.B". A null Namespace with Class "B" and Name "M" gives "B.M".
        /// </summary>
        public string FullName {
            get { return String.Format("{0}.{1}.{2}", Namespace, Class, Name ?? "").Trim(new char[] { '.' }); }
        }

        public Types Type { get; set; }

        public enum Types {
            Class,
            Struct,
            Enum,
            Interface,
            Constructor,
            Method,
            Property
        }
    }
}

/*
 * Stores one name per version in M_SS2007010101. The key is the version's own ID, so a version has
 * at most one row, which is declared to be deleted with it.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models.Metrics {
    [SQLite.Table("M_SS2007010101")]
    class Author {

        [SQLite.PrimaryKey, SQLite.ForeignKey(typeof(Version), OnDelete = "cascade")]
        public int ID { get; set; }

        [SQLite.Text]
        public string Name { get; set; }
    }
}

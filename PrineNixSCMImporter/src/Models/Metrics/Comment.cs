/*
 * Stores one text per version in M_SS2007010102. It is keyed by the version's ID, so a version has
 * at most one row, which is declared to cascade on delete.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models.Metrics {
    [SQLite.Table("M_SS2007010102")]
    class Comment {

        [SQLite.PrimaryKey, SQLite.ForeignKey(typeof(Version), OnDelete = "cascade")]
        public int ID { get; set; }

        [SQLite.Text]
        public string Name { get; set; }
    }
}

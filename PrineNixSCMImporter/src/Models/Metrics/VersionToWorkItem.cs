/*
 * Links a version number to a work item through an auto-numbered row ID, so one version may link
 * to several work items. Only the work item link cascades on delete.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models.Metrics {
    [Table("M_JK2013051501")]
    class VersionToWorkItem {

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int Version { get; set; }

        [ForeignKey(typeof(WorkItem), OnDelete = "cascade")]
        public int WorkItem { get; set; }
    }
}

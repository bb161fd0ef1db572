/*
 * Describes a registered metric: its text ID, a display name, and whether it applies per file or
 * per version. It also holds a description that may contain HTML markup and dependency IDs joined
 * by colons, as CalculateMetrics inserts them.
 */
using System;
using SQLite;

namespace PrineNix.SCMImporter.Models {
    [Table("Metrics")]
    class Metric {
        [Text]
        public string ID { get; set; }
        [Text]
        public string Name { get; set; }
        public Types Type { get; set; }
        [Text]
        public string Description { get; set; }
        [Text]
        public string Dependencies { get; set; }
        
        
        public enum Types {
            File,
            Version
        }
    }
}

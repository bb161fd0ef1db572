/*
 * Builds a table of repository file paths, each marked valid or obsolete. FilesInSnapshots maps
 * each server path to the time of a snapshot that lists it, AddItemsTo merges item lists into that
 * map, and Execute adds the latest tree with the current time. Execute then writes every path as a
 * File row inside one transaction, with foreign keys disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using PrineNix.SCMImporter.Models;
using Microsoft.TeamFoundation.VersionControl.Client;

using File = PrineNix.SCMImporter.Models.File;
using SCMServer = PrineNix.SCMImporter.SCMServer;

namespace PrineNix.SCMImporter.Commands
{
    class ImportFileTree : TfsCommand
    {
        public ImportFileTree() : base()
        {
            IsCommand("files", "Imports the file tree into the database.");
            AllowsAnyAdditionalArguments("[timestamp, ...] (UNIX timestamps of snapshots to include in the result)");
        }

        protected override void Execute(string[] snapshots, string[] input)
        {
            // Snapshot times are applied first and the current state last, so files still present
            // get the present time.
            var files = FilesInSnapshots(snapshots);
            // Captured once, before the latest tree is merged, so every current path carries
            // exactly this value and compares equal to it below.
            var present = DateTime.UtcNow;

            ExitIfCancelled(false);
            var currentState = Server.GetItems(Path, SCMServer.VersionSpec.Latest,
                SCMServer.RecursionType.Full, SCMServer.DeletedState.NonDeleted, Item.ItemType.File, false);
            AddItemsTo(files, currentState, present);

            InitProgress(files.Count, 0);

            // Foreign key checks are off only while these rows are written, and are turned back on
            // after the commit.
            Database.DisableForeignKeys();
            Database.BeginTransaction();
            foreach (var file in files)
            {
                ExitIfCancelled(false);
                // Only a time at or after present gives Valid. Paths seen only in snapshots keep
                // their snapshot time, so one taken in the past makes them Obsolete.
                Database.InsertOrUpdate(new File
                {
                    Path = file.Key,
                    Type = file.Value.CompareTo(present) >= 0
                        ? File.Types.Valid 
                        : File.Types.Obsolete,
                    Time = file.Value
                });
                UpdateProgress(0);
            }
            Database.Commit();
            Database.EnableForeignKeys();
        }

        protected Dictionary<string, DateTime> FilesInSnapshots(params string[] snapshots)
        {
            var files = new Dictionary<string, DateTime>();
            int unix;

            // Arguments are applied in the given order, not sorted by time, so with "200 100" a
            // path present in both ends with the time 100.
            foreach (var snapshot in snapshots)
            {
                ExitIfCancelled(false);
                // Timestamps that are not valid 32-bit integers are reported and skipped.
                if (Int32.TryParse(snapshot, out unix))
                {
                    var time = Date.FromUnix(unix);
                    // Each timestamp is turned into the first version after it, and the file tree
                    // is listed as of that version.
                    var version = Server.GetFirstVersionAfter(time);
                    var items = Server.GetItems(Path, version,
                        SCMServer.RecursionType.Full, SCMServer.DeletedState.NonDeleted, Item.ItemType.File, false);

                    AddItemsTo(files, items, time);
                }
                else
                {
                    Console.WriteLine("Skipped invalid snapshot timestamp: {0}.", snapshot);
                }
            }

            return files;
        }

        protected void AddItemsTo(Dictionary<string, DateTime> files, Item[] items, DateTime date)
        {
            foreach (var item in items)
            {
                if (item.itemType.Equals(Item.ItemType.File))
                {
                    // A file seen in several snapshots keeps the time of the last one applied.
                    files[item.ServerItem] = date;
                }
            }
        }
    }
}

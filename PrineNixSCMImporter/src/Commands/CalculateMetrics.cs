/*
 * Computes size and complexity metrics for the stored versions of each requested C# file and
 * writes them as file, class and method rows. Run opens the database and creates the tables before
 * Execute, since the version query and the inserts need them. Execute walks the IDs in one
 * transaction. CalculateFileMetrics opens the file's zip archive and picks versions without a row
 * in M_SS2007010201, and CalculateVersionMetrics extracts each entry into memory, runs the shared
 * Analyzer and replaces its LOC with CalcLOC's count. Rows are written top down: the file row,
 * then each class row followed by its method rows.
 */
using System;
using ManyConsole;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using PrineNix.SCMImporter.Models;
using Microsoft.TeamFoundation.Client;
using PrineNix.SCMImporter.Exceptions;
using System.Linq;
using Ionic.Zip;
using System.IO;
using CSharpMetrics;
using CSharpMetrics.Scopes;

namespace PrineNix.SCMImporter.Commands
{
    /// <summary>
    /// Database access, cancellation checks, progress and the stopwatch come from TfsCommand or its
    /// bases; this class adds only the metrics work.
    /// </summary>
    class CalculateMetrics : TfsCommand
    {
        /// <summary>
        /// One Analyzer serves every version in the run, and each Analyze call gets a fresh stream.
        /// </summary>
        protected Analyzer Analyzer = new Analyzer();

        public CalculateMetrics()
        {
            // Registers the console command name and its help text.
            IsCommand("metrics", "Calculates simple metrics of C# files");
        }

        /// <summary>
        /// Setup order matters: the input IDs are read, then the database is opened and the tables
        /// are created, and only then does the stopwatch start. The logged time therefore covers
        /// Execute alone. The exit code is Success even when some archives were missing.
        /// </summary>
        public override int Run(string[] remainingArguments)
        {
            var inputArguments = ParseInputArguments();
            InterceptSignals();
            this.MayExit = false;

            OpenDatabase();
            CreateTablesIfNecessary();
            ExitIfCancelled(false);

            stopWatch.Start();
            Execute(remainingArguments, inputArguments);
            stopWatch.Stop();

            LogExecutionTime(stopWatch.Elapsed);
            return (int)ExitCode.Success;
        }

        /// <summary>
        /// All inserts for all IDs share one transaction, committed once after the loop, including
        /// after the break below. An exception other than the two caught ones leaves the method
        /// before Commit is reached.
        /// </summary>
        protected override void Execute(string[] args, string[] ids)
        {
            Database.BeginTransaction();
            foreach (var id in ids)
            {
                ExitIfCancelled(false);

                try
                {
                    CalculateFileMetrics(id);
                }
                catch (FileNotFoundException)
                {
                    // The archive for this ID is missing. The file row is looked up only to print
                    // its path, and a missing row prints as "unknown file".
                    var file = Database.Find<Models.File>(id);
                    Console.WriteLine("No file contents downloaded for {0}", file != null ? file.Path : "unknown file");
                }
                catch (DirectoryNotFoundException)
                {
                    // Without the archive folder no later ID can succeed either, so the loop
                    // stops, and the transaction is still committed.
                    Console.WriteLine("No file contents downloaded yet.");
                    break;
                }
                
                // Reached for every ID handled, including those whose archive was missing, but not
                // for the IDs skipped by the break.
                UpdateProgress(2);
            }
            Database.Commit();
        }

        /// <summary>
        /// Execute catches the file-not-found and directory-not-found exceptions raised from this
        /// method.
        /// </summary>
        protected void CalculateFileMetrics(string id)
        {
            string archivePath = ArchivePathForFile(id);
            using (ZipFile zip = ZipFile.Read(archivePath))
            {
                // The left join with the null test keeps only those versions of this file that
                // have no row in M_SS2007010201 yet. The metric registered in
                // CreateTablesIfNecessary uses the same ID.
                var versions = Database.Query<Models.Version>(@"
                    select V.* from Versions V
                    left join M_SS2007010201 M on M.ID = V.ID
                    where V.File = ? and M.ID is null", id);
                
                foreach (var version in versions)
                {
                    // Checked before each version as well as before each file.
                    ExitIfCancelled(false);

                    // A version whose entry is absent from the archive gets no row, so the query
                    // can select it again on a later run.
                    if (zip.ContainsEntry(version.Name))
                    {
                        CalculateVersionMetrics(version, zip);
                    }
                }
            }
        }

        /// <summary>
        /// The entry is extracted into memory and rewound so the Analyzer reads it from the start.
        /// CalcLOC rewinds again itself, so the position Analyze leaves behind does not matter.
        /// </summary>
        protected void CalculateVersionMetrics(Models.Version version, ZipFile zipFile)
        {
            using (var memoryStream = new MemoryStream())
            {
                zipFile[version.Name].Extract(memoryStream);
                memoryStream.Seek(0, SeekOrigin.Begin);
                var file = Analyzer.Analyze(null, memoryStream);
                // The Analyzer's own LOC is overwritten by this count before the results are
                // stored.
                file.LOC = CalcLOC(memoryStream);

                InsertAnalyzeResults(version, file);
            }
        }

        protected int CalcLOC(Stream s) {
            bool isComment = false;
            s.Position = 0;
            var sr = new StreamReader(s);

            int result = 0;
            string content = sr.ReadToEnd();

            // Windows/Linux newlines are != newlines in file stream length calculations! -> unify 
            content = content.Replace("\r\n", "\n");
            content = content.Replace("\r", "\n");

            // A trailing newline yields a last empty element, which the length check leaves
            // uncounted.
            string[] lines = content.Split('\n');

            foreach (var ol in lines) {
                // Trimming lets indented comment markers match the prefix checks.
                var line = ol.Trim();

                if (!isComment) {
                    if (line.StartsWith("//"))
                        continue;

                    if (line.StartsWith("/*")) {
                        if (!line.Contains("*/")) {
                            isComment = true;
                            continue;
                        }
                    }
                    else {
                        // Blank lines are not counted.
                        if (line.Length > 0)
                            result++;
                    }

                    if (line.Contains("/*")) {
                        if (!line.Contains("*/")) {
                            isComment = true; // comment starts here, line still counts
                        }
                    }
                }
                else { // in comment!
                    if (line.Contains("*/")) {
                        if (line.Contains("/*")) {
                            if (line.IndexOf("/*") - line.IndexOf("*/") > 2) {
                                result++;
                            }
                        }
                        else {
                            isComment = false;
                            if (line.IndexOf("*/") < line.Length-2) {
                                result++;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the file-level row keyed by the version ID, then its classes. Values the Analyzer
        /// does not supply are stored as 0.
        /// </summary>
        protected void InsertAnalyzeResults(Models.Version version, CSharpMetrics.Scopes.File file)
        {
            Database.Insert(new Models.Size.File {
                ID = version.ID,
                MOD = file.NrClasses,
                MTD = file.NrMethods,
                LOC = file.LOC,
                MCB = file.Complexity,
                INV = file.Invocations,
                COM = file.CLOC,
                IDEP = file.NrImports,
                IF4 = 0,
                IF4c = 0,
                IF4v = 0
            });
            InsertFileClasses(version, file);
        }

        protected void InsertFileClasses(Models.Version version, CSharpMetrics.Scopes.File file)
        {
            // Each class in each namespace becomes one row, keyed by the version ID plus the class
            // full name, followed by its method rows.
            foreach (Namespace space in file.Namespaces.Values)
            {
                foreach (Class klass in space.Classes.Values)
                {
                    Database.Insert(new Models.Size.Class
                    {
                        ID = version.ID,
                        Module = klass.FullName,
                        LOC = klass.LOC,
                        MTD = klass.NrMethods,
                        PROP = klass.NrFields,
                        MCB = klass.Complexity,
                        INV = klass.Invocations,
                        COM = klass.CLOC,
                        WMC1 = 0,
                        WMCv = 0,
                        DIT = 0,
                        NOC = 0,
                        CBO = 0,
                        FIv = 0,
                        FIc = 0,
                        FI = 0,
                        FOv = 0,
                        FOc = 0,
                        FO = 0,
                        IF4v = 0,
                        IF4c = 0,
                        IF4 = 0
                    });
                    InsertClassMethods(version, klass);
                }
            }
        }

        /// <summary>
        /// Writes one row per method. Module holds the class full name, so method rows match their
        /// class row for the same version.
        /// </summary>
        protected void InsertClassMethods(Models.Version version, Class klass)
        {
            foreach (Method method in klass.Methods)
            {
                Database.Insert(new Models.Size.Method
                {
                    ID = version.ID,
                    Module = klass.FullName,
                    Prototype = method.Prototype,
                    SSIZE = method.NrParams,
                    LOC = method.LOC,
                    MCB = method.Complexity,
                    COM = method.CLOC,
                    INV = method.Invocations,
                    STC = method.MaxDepth
                });
            }
        }

        protected string ArchivePathForFile(string id)
        {
            // The path is relative, so it resolves against the process working directory; ID 17
            // gives ./extra/files/17.zip.
            return String.Format("./extra/files/{0}.zip", id);
        }

        protected override void CreateTablesIfNecessary()
        {
            base.CreateTablesIfNecessary();

            // The Metric row is inserted only when this CreateTable call returns true, which ties
            // registration to the file table's creation rather than to every run. The class and
            // method tables below are created regardless.
            if (Database.CreateTable<Models.Size.File>())
            {
                // Dependencies lists the required IDs joined by a colon.
                Database.Insert(new Models.Metric {
                    ID = "M_SS2007010201",
                    Name = "Basic metrics",
                    Type = Models.Metric.Types.Version,
                    Description = "Basic code metrics.<br />Computed using the basic metrics calculator.",
                    Dependencies = "D_SS2007010201_1:D_SS2007010201_2"
                });
            }

            Database.CreateTable<Models.Size.Class>();
            Database.CreateTable<Models.Size.Method>();
        }
    }
}

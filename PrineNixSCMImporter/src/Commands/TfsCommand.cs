/*
 * Base for console commands that work against a GIT or TFS repository and a local SQLite history
 * database. Run performs a fixed sequence: it reads optional extra arguments from standard input,
 * then picks the server type, normalizes the path, and connects. It then opens "history.db",
 * creates tables, runs the subclass's Execute and logs the elapsed time. Ctrl+C or Ctrl+Break
 * before the connection has finished exits at once. After that, the signal only sets Cancelled,
 * which ExitIfCancelled turns into an exception at the next check.
 */
using ManyConsole;
using Microsoft.TeamFoundation;
using PrineNix.SCMImporter.Exceptions;
using PrineNix.SCMImporter.Models;
using PrineNix.SCMImporter.Models.Metrics;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace PrineNix.SCMImporter.Commands
{
    abstract class TfsCommand : ConsoleCommand
    {
        public string Url { get; private set; }
        public string Path { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public string TypeString { get; private set; }

        public bool AdditionalArgumentsViaInput { get; set; }
        public bool MayExit { get; set; }
        public bool Cancelled { get; set; }

        public bool Progress { get; set; }

        public SQLiteConnection Database { get; private set; }
        public SCMServer Server { get; private set; }

        private HandlerRoutine SignalHandler;

        protected Stopwatch stopWatch;

        public TfsCommand()
        {
            stopWatch = new Stopwatch();
            HasRequiredOption("U|url=", "The URL of the TFS server.", v => Url = v);
            HasOption("P|path=", "Optional path relative to the root of the repository.", v => Path = v);
            HasOption("t|type=", "Type of repository", v => TypeString = v);
            HasOption("u|user=", "User to authenticate with.", v => User = v);
            HasOption("p|password=", "Password for the user.", v => Password = v);
            // Changes the process's working directory as soon as the option is parsed. That
            // directory decides where "history.db" and "timeLogs.txt" go and is passed to Connect.
            HasOption("d|directory=", "Use as current working directory.", v => Environment.CurrentDirectory = v);
            HasOption("progress", "Output progress information", v => Progress = (v != null));

            SkipsCommandSummaryBeforeRunning();
        }

        /// <summary>
        /// Reads lines until end of input or a line that is exactly "."; for example, "a", "b", "."
        /// gives ["a", "b"].
        /// </summary>
        protected string[] ParseInputArguments()
        {
            var list = new List<string>();
            string line;

            while ((line = Console.ReadLine()) != null && !line.Equals("."))
                list.Add(line);

            return list.ToArray();
        }

        protected abstract void Execute(string[] remainingArguments, string[] inputArguments);

        public override int Run(string[] remainingArguments)
        {
            var inputArguments = AdditionalArgumentsViaInput ? ParseInputArguments() : new string[0];

            // Immediate exit is allowed only until the connection is made; after that,
            // cancellation waits for the next check.
            MayExit = true;
            InterceptSignals();

            // The match is case-sensitive; a missing or other value aborts with ConnectionFailed.
            switch (TypeString) {
                case "GIT":
                    Server = SCMServerFactory.Create(SCMServerFactory.MODE.GIT);
                    break;
                case "TFS":
                    Server = SCMServerFactory.Create(SCMServerFactory.MODE.TFS);
                    break;
                default:
                    throw new AbortException(ExitCode.ConnectionFailed, "Unknown repo type");
            }

            Path = Server.PreparePath(Path);
            ExitIfCancelled();

            Connect();
            MayExit = false;
            ExitIfCancelled();

            OpenDatabase();
            ExitIfCancelled();

            CreateTablesIfNecessary();
            Console.WriteLine("Connected, executing request...");
            ExitIfCancelled();

            stopWatch.Start();
            // Only Execute is timed. Failures leave Run as exceptions, so only success returns an
            // exit code here.
            Execute(remainingArguments, inputArguments);
            stopWatch.Stop();
            LogExecutionTime(stopWatch.Elapsed);

            return (int)ExitCode.Success;
        }

        protected void RequiresAdditionalArgumentsViaInput()
        {
            AdditionalArgumentsViaInput = true;
        }

        /// <summary>
        /// With Progress on, total 120 prints "##0#120", and UpdateProgress(5) prints "#5".
        /// </summary>
        protected void InitProgress(int total, int gauge = 0)
        {
            if (Progress) {
                Console.WriteLine("##{0}#{1}", gauge, total);
            }
        }

        protected void UpdateProgress(int gauge = 0)
        {
            if (Progress) {
                Console.WriteLine("#{0}", gauge);
            }
        }

        protected void ExitIfCancelled(bool commit = false)
        {
            if (Cancelled) {
                // With commit set, the database is committed before the cancellation exception is
                // thrown.
                if (commit) Database.Commit();
                throw new CancelledException();
            }
        }

        protected void InterceptSignals()
        {
            // The handler is kept in a field so the delegate stays referenced while it is
            // registered.
            SignalHandler = new HandlerRoutine(HandleSignal);
            Program.SetConsoleCtrlHandler(SignalHandler, true);
        }

        private bool HandleSignal(CtrlTypes signal)
        {
            switch (signal) {
                case CtrlTypes.CTRL_C_EVENT:
                case CtrlTypes.CTRL_BREAK_EVENT:
                    if (MayExit) {
                        Environment.Exit((int)ExitCode.Cancelled);
                    } else {
                        Console.WriteLine("Process cancelled, may take a while before process has stopped.");
                        Cancelled = true;
                    }
                    break;
            }

            // Returning true reports the signal as handled, so the default termination does not
            // run once cancellation is cooperative.
            return true;
        }

        /// <summary>
        /// Argument errors become ConnectionFailed and unauthorized errors become
        /// AuthenticationFailed; any other exception propagates unchanged.
        /// </summary>
        protected void Connect()
        {
            try {
                Server.Connect(Url, Environment.CurrentDirectory, User, Password);
            } catch (ArgumentException e) {
                throw new AbortException(ExitCode.ConnectionFailed, e);
            } catch (Microsoft.TeamFoundation.TeamFoundationServerUnauthorizedException e) {
                throw new AbortException(ExitCode.AuthenticationFailed, e);
            }
        }

        protected void OpenDatabase()
        {
            Database = new SQLiteConnection("./history.db", DateTimeStorage.Unix);
            Database.EnableForeignKeys();
        }

        /// <summary>
        /// Virtual so subclasses can add their own tables; the two metric rows are inserted only
        /// when their table is created.
        /// </summary>
        protected virtual void CreateTablesIfNecessary()
        {
            Database.CreateTable<Models.Version>();
            Database.CreateTable<Models.File>();
            Database.CreateTable<Models.Metric>();

            // Creating a new table can mean new metric calculators that were
            // previously not taken into account. So start the process again.
            if (Database.CreateTable<Author>()) {
                Database.Insert(new Metric() {
                    ID = "M_SS2007010101",
                    Name = "Authors",
                    Type = Models.Metric.Types.Version,
                    Description = "Developer identity",
                    Dependencies = null
                });
            }

            // Same as with Authors.
            if (Database.CreateTable<Comment>()) {
                Database.Insert(new Metric() {
                    ID = "M_SS2007010102",
                    Name = "Comments",
                    Type = Models.Metric.Types.Version,
                    Description = "Version associated message log",
                    Dependencies = null
                });
            }
        }

        protected void LogExecutionTime(TimeSpan elapsed)
        {
            string command = this.Command + " " + String.Format("{0:#0}:{1:00}:{2:00}.{3:000}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds);
            // Opens the log in append mode, so each run adds a line such as "cmd 1:02:03.045".
            using (StreamWriter f = new StreamWriter("timeLogs.txt", true)) {
                f.WriteLine(command);
                f.Flush();
            }
        }
    }
}

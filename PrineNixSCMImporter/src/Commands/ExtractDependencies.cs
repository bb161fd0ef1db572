/*
 * Replays the history of the changesets under Path against a local working tree in extra/deps
 * under the current directory, and runs static dependency analysis on the solutions touched by the
 * changes. Deletions are applied to the tree at once. Other changed files collect in Changed until
 * a changeset is picked for analysis (every N-th id from the resume point). Then those files are
 * downloaded, mapped to solutions through the database or a search of parent folders, analyzed,
 * and passed to the solutions processor. The changeset is then stored as the resume point and
 * committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.TeamFoundation.VersionControl.Client;
using CSharpDeps.Scopes;
using CSharpDeps;
using System.Text.RegularExpressions;
using PrineNix.SCMImporter.Models.Deps;

using SCMServer = PrineNix.SCMImporter.SCMServer;
using Solution = PrineNix.SCMImporter.Models.Deps.Solution;
using Project = PrineNix.SCMImporter.Models.Deps.Project;
using Version = PrineNix.SCMImporter.Models.Version;
using File = Delimon.Win32.IO.File;
using Directory = Delimon.Win32.IO.Directory;

namespace PrineNix.SCMImporter.Commands
{
	class ExtractDependencies : TfsCommand
	{
		/// <summary>
		/// Caps how many changesets each history query asks for, and is the smallest step between
		/// query offsets.
		/// </summary>
		private static int COMMIT_CHUNK_SIZE = 100;
		/// <summary>
		/// Relative to the current directory; repository paths are appended to it to form local
		/// paths.
		/// </summary>
		private static string TMP_VERSION_PATH = "/extra/deps";

		/// <summary>
		/// Set by -v; it only takes effect when it is later than the stored resume point.
		/// </summary>
		protected int? StartVersion = null;
		protected Analyzer Analyzer = new Analyzer();
		protected Deps.SolutionsProcessor solutionsProcessor = new Deps.SolutionsProcessor();
		/// <summary>
		/// Set by -e and clamped to at least 1, so the modulo in Execute never divides by zero; "0"
		/// or an unparsable value gives 1.
		/// </summary>
		protected int AnalyzeEveryNthVersion = 1;
		/// <summary>
		/// Keyed by local path, so a later change to the same file replaces the earlier item and
		/// only the newest content is downloaded.
		/// </summary>
		protected Dictionary<string, Item> Changed = new Dictionary<string, Item>();

		public ExtractDependencies() : base()
		{
			IsCommand("dependencies", "Extract dependency information using static analysis.");

			HasOption<string>("v|version=", "Version to start analyzing from.",
				v => StartVersion = ParseOptionalInt(v)
			);
			HasOption<string>("e|every=", "Only analyze every N-th version",
				v => AnalyzeEveryNthVersion = Math.Max(1, ParseInt(v, 1))
			);
		}

		protected int? ParseOptionalInt(string v)
		{
			int res;
			return int.TryParse(v, out res) ? (int?)res : null;
		}

		protected int ParseInt(string v, int def = 0)
		{
			int res;
			return int.TryParse(v, out res) ? res : def;
		}
	
		protected override void Execute(string[] args, string[] input)
		{	
			// The transaction opened here is committed and reopened by MarkChangesetAnalyzed after
			// each analyzed changeset; the final Commit closes the last one.
			Database.DisableForeignKeys();
			Database.BeginTransaction();
			if (!System.IO.Directory.Exists(Environment.CurrentDirectory + TMP_VERSION_PATH))
			{
				System.IO.Directory.CreateDirectory(Environment.CurrentDirectory + TMP_VERSION_PATH);
			}

			int previousChangelist = LatestAnalyzedChangeset();

			if (StartVersion != null && StartVersion > previousChangelist)
			{
				previousChangelist = StartVersion.Value;
			}

			// Progress counts changeset ids from the resume point to the latest id inclusive; e.g.
			// resume 500 and latest 700 give 201 steps.
			InitProgress(Server.GetLatestChangesetId() - previousChangelist + 1, 0);

			int? nextChangelist = null;

			// Each query asks for at most COMMIT_CHUNK_SIZE changesets starting at offset. The next
			// offset is the one after the last changeset returned, and at least COMMIT_CHUNK_SIZE
			// further on, since changesets touching Path can be sparse.
			for (int offset = previousChangelist;
				offset < Server.GetLatestChangesetId();
				offset = Math.Max(offset + COMMIT_CHUNK_SIZE, (nextChangelist ?? offset) + 1))
			{
				var res = Server.QueryFileHistory(Path, SCMServer.RecursionType.Full,
					new SCMServer.VersionSpec(offset), COMMIT_CHUNK_SIZE, true, true);

				foreach (var changeset in res)
				{
					ExitIfCancelled(true); // valid exit case #1

					TrackChangesInChangeset(changeset);

					// Only ids whose distance from the resume point is a multiple of N are
					// analyzed; e.g. resume 500 and N = 10 analyze 510 and 520, while 505 is only
					// tracked and its files wait in Changed.
					if ((changeset.ChangesetId - previousChangelist) % AnalyzeEveryNthVersion == 0)
					{
						AnalyzeChangeset(changeset);
					}

					// Seeding with id - 1 makes the first changeset advance progress by one step;
					// later ones advance by the gap in ids, e.g. 120 then 125 gives 5 steps, so
					// ids that do not touch Path still count.
					if (nextChangelist == null) nextChangelist = changeset.ChangesetId - 1;
					for (int requested = 0;
						requested < changeset.ChangesetId - nextChangelist;
						requested++)
					{
						UpdateProgress(0);
						UpdateProgress(2);
					}

					// Also feeds the offset of the next query in the enclosing loop.
					nextChangelist = changeset.ChangesetId;
				}
			}

			Database.Commit();
		}

		protected int LatestAnalyzedChangeset()
		{
			// A single State row with ID 1 holds the last analyzed changeset; with no row, history
			// starts from 0.
			var state = Database.Table<State>().Where(s => s.ID == 1).FirstOrDefault();
			return state != null ? state.Changelog : 0;
		}

		protected int MostRecentChangeset()
		{
			return Server.GetLatestChangesetId();
		}

		protected void TrackChangesInChangeset(ChangeSet changeset)
		{
			foreach (var change in changeset.Changes)
			{
				switch (change.ChangeType)
				{
					case ChangeSet.ChangeType.Delete:
						DeleteItem(change.Item);
						break;
					default:
						TrackItem(change.Item);
						break;
				}
			}
		}

		void TrackItem(Item item)
		{
			var path = GetItemPath(item);
			// Folders and excluded file types give a null path and are not tracked.
			if (path != null) Changed[path] = item;
		}

		protected void DeleteItem(Item item)
		{
			// A folder is deleted with all its contents.
			var path = LocalPathFromRepositoryPath(item.ServerItem);
			if (item.itemType == Item.ItemType.File)
			{
				if (File.Exists(path))
				{
					File.Delete(path);
				}
			}
			else if (item.itemType == Item.ItemType.Folder)
			{
				if (Directory.Exists(path))
				{
					Directory.Delete(path, true);
				}
			}
		}

		protected string GetItemPath(Item item)
		{
			if (item.itemType == Item.ItemType.File && IsRelevantItem(item))
			{
				return LocalPathFromRepositoryPath(item.ServerItem);
			}
			else
			{
				return null;
			}
		}

		protected string LocalPathFromRepositoryPath(string path)
		{
			// The leading $ is dropped, and every forward slash in the whole result becomes a
			// backslash; e.g. "$/Proj/a.cs" becomes "<cwd>\extra\deps\Proj\a.cs".
			return String.Format("{0}{1}{2}",
				Environment.CurrentDirectory,
				TMP_VERSION_PATH,
				Regex.Replace(path, @"^\$", "")
			).Replace('/', '\\');
		}

		/// <summary>
		/// Reverses LocalPathFromRepositoryPath: everything up to and including the working tree
		/// path is dropped, and the server writes the rest as its repository path.
		/// </summary>
		protected string RepositoryPathFromLocalPath(string path)
		{
			// Backslashes are turned back into slashes first so that the slash-based pattern can
			// match; the greedy .* removes everything up to the last occurrence of it.
			return Server.PreparePath(Regex.Replace(path.Replace("\\", "/"),
				@".*" + TMP_VERSION_PATH, "",
				RegexOptions.Compiled));
		}

		protected bool IsRelevantItem(Item item)
		{
			// The match is anchored at the end and ignores case; in "as.x" the dot matches any
			// single character.
			return !Regex.IsMatch(item.ServerItem,
				@"\.(?:png|gif|jpg|js|css|html?|docx?|xlsx?|pdf|as.x|resx|master)$",
				RegexOptions.IgnoreCase | RegexOptions.Compiled);
		}

		protected Deps.Processor InitProcessor(Deps.Processor processor, ChangeSet changeset)
		{
			return processor.Init(Database, Server, changeset, null, null, null);
		}

		protected void AnalyzeChangeset(ChangeSet changeset)
		{
			// With nothing pending, the changeset is still marked as analyzed.
			if (Changed.Count() > 0)
			{
				DownloadChangedItems();
				AnalyzeChanges(changeset);
				// Cleared only after analysis, so files from changesets that were not picked are
				// carried forward to the next picked one.
				Changed.Clear();
			}

			MarkChangesetAnalyzed(changeset.ChangesetId);
		}

		protected void DownloadChangedItems()
		{
			InitProgress(Changed.Count, 1);

			foreach (var pair in Changed)
			{
				DownloadItem(pair.Value, pair.Key);
				UpdateProgress(1);
			}
		}

		protected void DownloadItem(Item item, string path)
		{
			// Missing ancestor folders are collected by walking upward to the first existing one,
			// then created outermost first.
			var dir = Delimon.Win32.IO.Path.GetDirectoryName(path);
			if (!Directory.Exists(dir))
			{
				var create = new List<string>();
				while(!Directory.Exists(dir))
				{
					create.Add(dir);
					dir = Delimon.Win32.IO.Path.GetDirectoryName(dir);
				}
				create.Reverse();

				foreach (var d in create)
				{
					Directory.CreateDirectory(d);
				}
			}

			// Create mode overwrites any existing local copy.
			using (var input = item.fileStream)
			using (var output = File.Open(path, Delimon.Win32.IO.FileMode.Create, Delimon.Win32.IO.FileAccess.Write))
			{
				input.CopyTo(output);
			}
		}

		protected void AnalyzeChanges(ChangeSet changeset)
		{
			// PreProcess runs once before the solutions and PostProcess once after; each valid
			// result is processed in between, while a null result is logged and skipped.
			var solutions = SolutionsToAnalyze();

			InitProcessor(solutionsProcessor, changeset).PreProcess();

			InitProgress(solutions.Length, 1);
			foreach (var solutionPath in solutions)
			{
				Console.WriteLine("Analyzing solution {0}:{1}",
					changeset.ChangesetId,
					solutionPath
				);

				var analyzed = Analyzer.Analyze(solutionPath);
				if (analyzed != null)
				{
					ProcessAnalyzationResults(changeset, analyzed);
				}
				else
				{
					Console.WriteLine("Invalid solution {0}", solutionPath);
				}

				UpdateProgress(1);
			}

			solutionsProcessor.PostProcess();
		}

		protected void ProcessAnalyzationResults(ChangeSet changeset, CSharpDeps.Scopes.Solution solution)
		{
			// The processor is initialized again with the same changeset before each Process call.
			InitProcessor(solutionsProcessor, changeset)
				.Process(solution);
		}

		protected string[] SolutionsToAnalyze()
		{
			// A set, so a solution shared by several changed files is analyzed once.
			var solutions = new HashSet<string>();

			foreach (var path in Changed.Keys)
			{
				var newSolutions = DetermineSolution(path);
				solutions.UnionWith(newSolutions);
			}

			return solutions.ToArray();
		}

		protected IEnumerable<string> DetermineSolution(string path)
		{
			// A solution file stands for itself. Other files use the solution recorded for them in
			// the database, but only if that .sln exists locally; otherwise the folders above them
			// are searched.
			if (path.EndsWith(".sln"))
			{
				yield return path;
			}
			else
			{
				// check DB first
				var dbPath = RepositoryPathFromLocalPath(path);
				var file = Database.Table<Models.Deps.File>()
					.Where(f => f.Path == dbPath)
					.FirstOrDefault();
				var _solution = file != null
					? (Database.Find<Models.Deps.Solution>(file.Solution))
					: null;
				var solution = _solution != null
					? LocalPathFromRepositoryPath(_solution.Path)
					: null;

				if (solution != null && File.Exists(solution))
				{
					yield return solution;
				}
				else
				{
					foreach (var foundSln in FindSolutionFile(path))
					{
						yield return foundSln;
					}
				}
			}
		}

		protected IEnumerable<string> FindSolutionFile(string path)
		{
			var dir = Delimon.Win32.IO.Path.GetDirectoryName(path);
			// Walks upward while still under <cwd>/extra/ and stops at the first folder holding
			// any .sln, returning all of them; e.g. with nothing in B, a file in A\B\ yields both
			// A\X.sln and A\Y.sln. If no folder has one, nothing is returned.
			while (dir.Replace('\\', '/').StartsWith(Environment.CurrentDirectory.Replace('\\', '/') + "/extra/"))
			{
				var solutions = Directory.GetFiles(dir, "*.sln");
				foreach (var solution in solutions)
				{
					yield return solution;
				}
				if (solutions.Length > 0) break;
				dir = Delimon.Win32.IO.Path.GetDirectoryName(dir);
			}
		}

		protected void MarkChangesetAnalyzed(int id)
		{
			// Committing per analyzed changeset lets a cancelled run resume after it; the new
			// transaction serves the changesets that follow.
			Database.InsertOrUpdate(new State { ID = 1, Changelog = id});

			Database.Commit();
			Database.BeginTransaction();
		}

		protected override void CreateTablesIfNecessary()
		{
			base.CreateTablesIfNecessary();

			// The metric row is inserted only when creating the State table returns true; the
			// remaining tables are created in every case.
			if (Database.CreateTable<State>())
			{
				Database.Insert(new Models.Metric
				{
					ID = "M_TFS_Deps_State",
					Name = "Dependencies",
					Type = Models.Metric.Types.Version,
					Description =
						"C# code dependencies analyzer.<br />"
						+ "Only available for TFS repositories.",
					Dependencies =
						"D_TFS_Deps_Solutions"
						+ ";D_TFS_Deps_Projects;D_TFS_Deps_Files"
						+ ";D_TFS_Deps_Members:D_TFS_Deps_Relations"
						+ ":D_TFS_Deps_VersionedClasses:D_TFS_Deps_VersionedMethods"
						+ ":D_TFS_Deps_ClassMetrics:D_TFS_Deps_MethodMetrics"
				});
			}

			Database.CreateTable<Solution>();
			Database.CreateTable<Project>();
			Database.CreateTable<Models.Deps.File>();
			Database.CreateTable<Member>();
			Database.CreateTable<Relation>();

			Database.CreateTable<VersionedClass>();
			Database.CreateTable<VersionedMethod>();

			Database.CreateTable<ClassMetric>();
			Database.CreateTable<MethodMetric>();
		}
	}
}

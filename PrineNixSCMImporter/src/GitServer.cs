/*
 * Serves a git repository through the SCMServer interface. Commits are numbered from 0 for the
 * oldest up to Count - 1 for the head, and those numbers act as changeset ids. Connect must run
 * first, because it sets the repo field that every other method reads. QueryFileHistory diffs each
 * commit against its predecessor, and GetItems diffs one commit against an empty tree. Both build
 * ChangeSet and Item objects through getChangeSet, which uses ConvertHelper to translate change
 * kinds and modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibGit2Sharp;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace PrineNix.SCMImporter
{
	class GitServer : SCMServer
	{
		private static string REPO_DIR_PREFIX = "/extra/git_repo/";
		
		public string Url  { get; private set; }
		public string User { get; private set; }
		public string Password { get; private set; }
		
		private Repository repo;
		/// <summary>
		/// If the local clone already exists, it is reused and refreshed by a forced fetch of every
		/// origin branch into the local branch of the same name; otherwise a bare clone is made. On
		/// both paths, every credential request is answered with the given user and password.
		/// </summary>
		public override void Connect(string url, string directory, string user, string password)
		{			
			// Get the repository directory
			int last = url.LastIndexOf("/");
			int j = url.IndexOf(".git");
				   j = ( j == (-1) ) ? url.Length : j;
			
			string repoName = url.Substring(last, j - last);
			string LOCAL_PATH = directory + REPO_DIR_PREFIX;
			
			if (Directory.Exists(LOCAL_PATH))
			{
				repo = new Repository(LOCAL_PATH);
				FetchOptions opts = new FetchOptions {
					CredentialsProvider = (urli,usernameFromUrl,types) =>
						new UsernamePasswordCredentials { Username = user, Password = password }
				};
				Remote remote = repo.Network.Remotes["origin"];
				LibGit2Sharp.Commands.Fetch(repo, remote.Name, new[] { "+refs/heads/*:refs/heads/*" }, opts, null);
			}
			else{
				CloneOptions cOpts = new CloneOptions {
			    	IsBare = true,
					FetchOptions = { CredentialsProvider = (_url,_user,_cred) => new UsernamePasswordCredentials { Username = user, Password = password } }
				};
				Repository.Clone(url, LOCAL_PATH, cOpts);
				Directory.CreateDirectory(LOCAL_PATH);
				repo = new Repository(LOCAL_PATH);
			}
		}
		
		public override string PreparePath(string path) {
			return string.IsNullOrEmpty(path) ? "" : path;
		}

		/// <summary>
		/// Counts the commits newer than dt, stopping at the first one at or before it, and
		/// subtracts that count from the total. For example, with 10 commits of which the newest 3
		/// are after dt, the result is version 7.
		/// </summary>
		public override SCMServer.VersionSpec GetFirstVersionAfter(DateTime dt)
		{
			int count = 0;
			// Commits are enumurated in reverse order
			foreach(Commit c in repo.Commits)
			{
				if ( c.Author.When.CompareTo(dt) <= 0 ) { break; }
				count++;
			}
			
			return new SCMServer.VersionSpec( repo.Commits.Count() - count );
		}
		
		public override IEnumerable<ChangeSet> QueryFileHistory(
			string path,
			SCMServer.RecursionType recursion,
			SCMServer.VersionSpec versionFrom,
			int maxCount,
			bool includeChanges,
			bool includeDownloadInfo)
		{
			List<ChangeSet> changesets = new List<ChangeSet>();
			
			// Starts one commit early so the first requested version has a parent to diff against:
			// versionFrom 5 with maxCount 10 reads commits 4 to 14 and yields changesets 5 to 14.
			// For versionFrom 0 the -1 clamps to 0, so commit 0 is instead diffed against an empty
			// tree below.
			SCMServer.VersionSpec subsetFrom = new SCMServer.VersionSpec( versionFrom.version -1 );
			SCMServer.VersionSpec subsetTo   = new SCMServer.VersionSpec( versionFrom.version + maxCount );
			Commit[] orderedCommits = commitsFromVersion(subsetFrom, subsetTo).ToArray();
			if (versionFrom.version == 0) {
				Console.WriteLine(String.Format("{0:HH:mm:ss tt}: ", DateTime.Now) + "QueryFileHistory:ProcessCommit:"+ 1);
				ChangeSet cs = getChangeSet(null, orderedCommits[0], includeDownloadInfo, 0);
				if (0 < cs.Changes.Count()) {
					changesets.Add(cs);
				}
			}
			
			for (int i = 1; i < orderedCommits.Count(); i++)
			{
				int index = subsetFrom.version + i;
				
				Console.WriteLine(String.Format("{0:HH:mm:ss tt}: ", DateTime.Now) + "QueryFileHistory:ProcessCommit:"+ index);

				ChangeSet cs = getChangeSet(orderedCommits[i-1], orderedCommits[i], includeDownloadInfo, index);
				// Commits whose diff is empty are dropped, so the ids in the result may have gaps.
				if (0 < cs.Changes.Count()) {
					changesets.Add(cs);
				}
			}
			
			return changesets;
		}
		
		/// <summary>
		/// Walks commits from the head, so position 0 is the head and the returned number is Count
		/// - 1 - position; -1 means the commit was not found. Each call walks the whole history
		/// again.
		/// </summary>
		private int getCommitNumber(Commit c)
		{
			int count = 0;
			foreach(Commit x in repo.Commits) {
				if (x.Equals(c)) {
					return repo.Commits.Count() - 1 - count;
				}
				count++;
			}
			return -1;
		}

		public override int GetLatestChangesetId()
		{
			return repo.Commits.Count() - 1;
		}
		
		public override Item[] GetItems(string path,
										SCMServer.VersionSpec version,
										SCMServer.RecursionType recursion,
										SCMServer.DeletedState deletedState,
		                         		Item.ItemType itemType,
		                         		bool includeDownloadInfo)
		{
			List<Item> items = new List<Item>();
			bool isNonDeleted = deletedState.Equals(SCMServer.DeletedState.NonDeleted);
			// Version v gives the tree of commit v - 1 (commitFromVersion), the tree just before the
			// version that GetFirstVersionAfter returns; before version 0 there is no tree yet.
			if (version.version == 0) { return items.ToArray(); }

			// Diffing from a null tree reports every entry as added, so this lists the whole
			// snapshot of that commit rather than one commit's changes.
			ChangeSet allItems = getChangeSet(null, commitFromVersion(version), includeDownloadInfo, -1);
			foreach (ChangeSet.Change i in allItems.Changes)
			{
				// With NonDeleted, a Delete change removes the first earlier item that has the
				// same server path and whose type matches itemType, or any type when itemType is
				// Any.
				if (isNonDeleted && i.ChangeType.Equals(ChangeSet.ChangeType.Delete))
				{
					Item deleted = i.Item;
					foreach (Item item in items)
					{
						if (Item.ItemType.Any.Equals(itemType) || item.itemType.Equals(itemType)) {
							if (deleted.ServerItem.Equals(item.ServerItem)) {
								items.Remove(item);
								// The break right after Remove is required, because continuing the
								// foreach over the modified list would throw.
								break;
							}
						}
					}
				}
				else
				{
					items.Add(i.Item);
				}
			}

			return items.ToArray();
		}

		private ChangeSet getChangeSet(Commit previous, Commit current, bool includeFileContent, int commitNumber) {
			Tree from_tree = previous != null ? previous.Tree : null;
			Tree to_tree = current != null ? current.Tree : null;
			
			TreeChanges changes = repo.Diff.Compare<TreeChanges>(from_tree, to_tree);
			var enumerator = changes.GetEnumerator();
			List<ChangeSet.Change> changeList = new List<ChangeSet.Change>();
						
			while (enumerator.MoveNext())
			{
				var item = enumerator.Current;
				Item.ItemType itemType = ConvertHelper.FromMode(item.Mode);
				// Adds a leading slash and turns backslashes into slashes, so "src\a.cs" becomes
				// "/src/a.cs".
				string serverItemPath = "/" + item.Path.Replace('\\', '/');
				Stream fileStream = includeFileContent ? getFileStreamFromOid(item.Oid) : null;
				Item newItem = new Item(itemType, serverItemPath, fileStream);
				ChangeSet.Change newChange = new ChangeSet.Change(newItem, ConvertHelper.FromChangeKind(item.Status));
				changeList.Add(newChange);
			}

			/* Clear tree object. */
			from_tree = null;
			to_tree = null;
			changes = null;

			// A commitNumber of -1 means the number must be looked up, which costs a full history
			// walk in getCommitNumber.
			int n = commitNumber != -1 ? commitNumber : getCommitNumber(current);
			DateTime date = current.Author.When.DateTime;
			string committer = current.Author.ToString();

			return new ChangeSet(n, date, committer, current.Message, changeList);
		}

		private Stream getFileStreamFromOid(ObjectId objectid) {
			Blob blob = repo.Lookup<Blob>(objectid);
			return blob != null ? blob.GetContentStream() : null;
		}

		private Commit commitFromVersion(SCMServer.VersionSpec versionFrom) {
			// Version v picks commit v - 1 by skipping Count - v commits from the head: with 10
			// commits, version 3 skips 7 and returns commit 2. A version above Count gives a
			// negative skip and returns the head, while version 0 skips every commit and reaches
			// the throw.
			int skipCount = versionFrom.Equals(SCMServer.VersionSpec.Latest) ? 0 : repo.Commits.Count() - versionFrom.version;
			foreach(Commit c in repo.Commits.ToArray()) {
				if (0 < skipCount) { skipCount--; } else { return c; }
			}
			throw new System.ArgumentException("This commit does not exist");
		}
		
		/// <summary>
		/// Returns versionTo - versionFrom commits reachable from HEAD, ordered oldest first by
		/// time and starting at position versionFrom.
		/// </summary>
		private List<Commit> commitsFromVersion( SCMServer.VersionSpec versionFrom, SCMServer.VersionSpec versionTo)
		{
			var filter = new CommitFilter
			{
				SortBy = CommitSortStrategies.Reverse | CommitSortStrategies.Time,
				IncludeReachableFrom = repo.Head
			};
			var commits = repo.Commits.QueryBy(filter);
			int from = Math.Max(versionFrom.version, 0);
			int count = versionTo.version - versionFrom.version;
			
			return commits.Skip(from).Take(count).ToList();
		}
		
		public override RepoOperationMode GetRepoMode() {
			return SCMServer.RepoOperationMode.VERTICAL;
		}
	}
}

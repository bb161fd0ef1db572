/*
 * Declares the operations every SCM back end provides, from connecting through reading history and
 * item listings. It also holds the version type the back ends share and a factory that builds a
 * back end by mode. GitServer needs Connect to run before its query methods, since they read the
 * repository it opens.
 */
using System;
using System.Collections.Generic;

namespace PrineNix.SCMImporter
{
	public abstract class SCMServer
	{
		public class VersionSpec
		{
			/// <summary>
			/// VersionSpec does not override Equals, so a comparison against Latest matches only
			/// this instance, not another VersionSpec that holds Int32.MaxValue.
			/// </summary>
			public static VersionSpec Latest = new VersionSpec(Int32.MaxValue);
			public int version { get; private set; }
			
			public VersionSpec(int version) {
				// Negative versions are clamped to 0, so a caller computing version - 1 for
				// version 0 gets 0 back.
				this.version = Math.Max(0, version);
			}
			
			public override string ToString() {
				return base.ToString() + ": " + version.ToString();
			}
		}
		public enum RepoOperationMode   { HORIZONTAL, VERTICAL }
		public enum DeletedState        { NonDeleted, Deleted, Any }
		public enum RecursionType       { None, Full }

		// Setup connection
		public abstract void Connect(string url, string directory, string user, string password);
		public abstract string PreparePath(string path);
		public abstract VersionSpec GetFirstVersionAfter(DateTime dt);

		// Extract raw data and manufacture corresponding class instance.
		public abstract IEnumerable<ChangeSet> QueryFileHistory(
			            string                path,
			            RecursionType         recursion,
			            VersionSpec           versionFrom,
			            int                   maxCount,
			            bool                  includeChanges,
			            bool                  includeDownloadInfo);

		public abstract Item[] GetItems(
			            string                path,
			            VersionSpec           version,
			            RecursionType         recursion,
			            DeletedState          deletedState,
			            Item.ItemType         itemType,
			            bool                  includeDownloadInfo);

		// Save all library-specific operations in the method bodies
		public abstract int GetLatestChangesetId();
		public abstract RepoOperationMode GetRepoMode();
	}

	class SCMServerFactory
	{
		public enum MODE {GIT, TFS}

		/// <summary>
		/// Each call builds a new back end for the given mode; a value outside the enum throws
		/// NotImplementedException.
		/// </summary>
		public static SCMServer Create(MODE mode)
		{
			switch (mode)
			{
				case MODE.GIT:
					return new GitServer();
				case MODE.TFS:
					return new TFSServer();
				default:
					throw new NotImplementedException("This type of SCM is not implemented.");
			}
		}
	}
}

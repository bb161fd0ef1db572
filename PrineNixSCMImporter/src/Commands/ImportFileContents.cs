/*
 * Stores every recorded version of the chosen files in one zip archive per file under
 * ./extra/files, one entry per changeset named by its id. File ids arrive as input, and unknown
 * ids are logged and skipped. In horizontal repository mode, history is fetched per file.
 * Otherwise the whole repository is read in chunks of changesets and scanned for the wanted paths.
 * Entries already present are kept, so a run only adds missing versions.
 */
using System;

using PrineNix.SCMImporter.Models;
using SCMServer = PrineNix.SCMImporter.SCMServer;
using Directory = Delimon.Win32.IO.Directory;
using File = Delimon.Win32.IO.File;

using System.Collections.Generic;
using System.Linq;
using System.IO;

using SQLite;

using Microsoft.TeamFoundation.VersionControl.Client;
using Ionic.Zip;
using PrineNix.SCMImporter.Models.Metrics;

namespace PrineNix.SCMImporter.Commands
{
	class ImportFileContents : TfsCommand
	{
		/// <summary>
		/// Relative to the current working directory.
		/// </summary>
		private static string TMP_VERSION_PATH = "./extra/files";
		private static int COMMIT_CHUNK_SIZE = 100;

		public ImportFileContents() : base()
		{
			IsCommand("contents", "Imports the contents of the specified files at the given snapshot times");

			RequiresAdditionalArgumentsViaInput();
		}

		protected override void Execute(string[] args, string[] ids)
		{
			// Sized for the per-file loop; vertical mode resets it to the number of chunks.
			InitProgress(ids.Length, 0);

			if (!System.IO.Directory.Exists(TMP_VERSION_PATH))
			{
				System.IO.Directory.CreateDirectory(TMP_VERSION_PATH);
			}

			var files = new List<Models.File>();
			foreach (var id in ids)
			{
				ExitIfCancelled(false);
				var file = Database.Find<Models.File>(id);
				if (file != null)
				{
					files.Add(file);
				}
				else
				{
					Console.WriteLine("File with id [{0}] does not exist in the database.", id);
				}
			}

			ImportVersions(files);
		}

		protected void ImportVersions(List<Models.File> files)
		{
			if (Server.GetRepoMode().Equals(SCMServer.RepoOperationMode.HORIZONTAL))
			{
				ImportVersionsHorizontal(files);
			}
			else
			{
				ImportVersionsVertical(files);
			}
		}

		protected void ImportVersionsHorizontal(List<Models.File> files)
		{
			foreach (var file in files)
			{
				var versionedArchivePath = ArchivePathForFile(file);
				using (var zipFile = new ZipFile(versionedArchivePath))
				{
					// Resumes one past the highest archived id; an empty archive starts at 1, and
					// Int32.MaxValue asks for the whole remaining history in one query.
					var latestImportedChangelog = LatestImportedChangelog(zipFile) + 1;
					var changesets = Server.QueryFileHistory(file.Path, SCMServer.RecursionType.None,
						new SCMServer.VersionSpec(latestImportedChangelog), Int32.MaxValue, true, true);
					foreach (var changeset in changesets)
					{
						ExitIfCancelled(false);
						PutChangesetContents(changeset, zipFile);
					}
					zipFile.Save();
				}
				UpdateProgress(0);
			}
		}

		protected void ImportVersionsVertical(List<Models.File> files)
		{
			int latestVersion = Server.GetLatestChangesetId();
			// E.g. latest id 250 gives 3 queries, starting at 0, 100 and 200.
			int queryRequests = (latestVersion / COMMIT_CHUNK_SIZE) + 1;

			InitProgress(queryRequests, 0);

			for (int startVersion = 0;
				startVersion <= latestVersion;
				startVersion += COMMIT_CHUNK_SIZE)
			{
				// An empty path with full recursion covers the whole repository; each file's
				// archive is opened and saved once per chunk.
				var changesets = Server.QueryFileHistory("", SCMServer.RecursionType.Full,
						new SCMServer.VersionSpec(startVersion), COMMIT_CHUNK_SIZE, true, true);

				foreach (var file in files)
				{
					var versionedArchivePath = ArchivePathForFile(file);
					using (var zipFile = new ZipFile(versionedArchivePath))
					{
						foreach (var changeset in changesets)
						{
							ExitIfCancelled(false);
							foreach (var change in changeset.Changes)
							{
								// HACK better do that server-side
								if (change.Item != null && file.Path.Equals(change.Item.ServerItem))
								{
									ExitIfCancelled(false);
									PutChangeContents(changeset, change, zipFile);
									// Only the first change to the file in a changeset is stored.
									break;
								}
							}
						}
						zipFile.Save();
					}
				}

				UpdateProgress(0);
			}
		}

		protected void PutChangeContents(ChangeSet changeset, ChangeSet.Change change, ZipFile zipFile)
		{
			// An existing entry for this changeset means no download; a null stream adds nothing.
			if (zipFile.ContainsEntry(changeset.ChangesetId.ToString()))
			{
				return;
			}
			else if (change.Item != null)
			{
				using (var stream = change.Item.fileStream)
				{
					if (stream == null) return;
					zipFile.AddEntry(changeset.ChangesetId.ToString(), GetBytes(stream));
				}
			}
		}

		protected void PutChangesetContents(ChangeSet changeset, ZipFile zipFile)
		{
			if (zipFile.ContainsEntry(changeset.ChangesetId.ToString()))
			{
				return;
			}
			else if (0 < changeset.Changes.Count())
			{
				// Only the first change is read; the horizontal query is for a single path without
				// recursion.
				var first = changeset.Changes.FirstOrDefault();
				
				if (first.Item != null)
				{
					using (var stream = first.Item.fileStream)
					{
						if (stream == null) return;
						zipFile.AddEntry(changeset.ChangesetId.ToString(), GetBytes(stream));
					}
				}
			}
		}

		protected byte[] GetBytes(Stream input)
		{
			// Copies in 32 KiB blocks until Read returns 0, holding the whole file in memory.
			byte[] buffer = new byte[16 * 1024 * 2];
			using (MemoryStream ms = new MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		// HACK atm the zips keep growing; ids are rather a workaround for having overlapping timestamps
		protected int LatestImportedChangelog(ZipFile zipFile)
		{
			// Entry names are parsed as integers, so an entry that is not a number throws
			// FormatException.
			return zipFile.EntryFileNames.Count > 0
				? zipFile.EntryFileNames.Select(n => Int32.Parse(n)).Max()
				: 0;
		}

		protected string ArchivePathForFile(Models.File file)
		{
			// E.g. file id 42 maps to ./extra/files/42.zip.
			return String.Format(TMP_VERSION_PATH + "/{0}.zip", file.ID);
		}
	}
}

/* This file manages conversion of Item.ItemType and ChangeSet.ChangeType. */

using System;
using LibGit2Sharp;

namespace PrineNix.SCMImporter
{
	public static class ConvertHelper
	{
		/// <summary>
		/// Collapses LibGit2Sharp change kinds into four change types: Copied counts as Add, and
		/// Renamed and TypeChanged count as Edit. Kinds that carry no change, such as Unmodified or
		/// Ignored, become None.
		/// </summary>
		public static ChangeSet.ChangeType FromChangeKind(ChangeKind changeKind)
		{
			switch (changeKind)
			{
				case ChangeKind.Added:
				case ChangeKind.Copied:
					return ChangeSet.ChangeType.Add;
				case ChangeKind.Deleted:
					return ChangeSet.ChangeType.Delete;
				case ChangeKind.Modified:
				case ChangeKind.Renamed:
				case ChangeKind.TypeChanged:
					return ChangeSet.ChangeType.Edit;
				case ChangeKind.Unmodified:
				case ChangeKind.Ignored:
				case ChangeKind.Untracked:
				case ChangeKind.Unreadable:
				    return ChangeSet.ChangeType.None;
				// Any kind not listed here is written to the console and then throws, so a new
				// enum value fails loudly instead of mapping to a silent None.
				default:
					Console.WriteLine("Unexpected ChangeKind: " + changeKind.ToString());
					throw new NotImplementedException();
			}
		}
		
		/// <summary>
		/// Symbolic links are mapped to Folder, and submodule links (GitLink) and Nonexistent
		/// entries to None.
		/// </summary>
		public static Item.ItemType FromMode(Mode mode)
		{
			switch (mode)
			{
				case Mode.Directory:
				case Mode.SymbolicLink:
					return Item.ItemType.Folder;
				case Mode.NonExecutableFile:
				case Mode.NonExecutableGroupWritableFile:
				case Mode.ExecutableFile:
					return Item.ItemType.File;
				case Mode.Nonexistent:
				case Mode.GitLink:
					return Item.ItemType.None;
				default:
					Console.WriteLine("Unexpected Mode: " + mode.ToString());
					throw new NotImplementedException();
			}
		}
	}
}

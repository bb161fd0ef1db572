/*
 * Rebuilds the tables that link work items to changesets from a TFS work item store. Every work
 * item with at least one external link is queried, and its links are decoded. Each link to a
 * changeset yields one VersionToWorkItem row. Work items without a changeset link are not stored.
 * Servers that are not TFS throw before any database change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrineNix.SCMImporter.Models;
using PrineNix.SCMImporter.Models.Metrics;


using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

using WorkItem = Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem;

namespace PrineNix.SCMImporter.Commands
{
	class ExtractWorkItemMetric : TfsCommand
	{
		public ExtractWorkItemMetric()
			: base()
		{
			IsCommand("work-items", "Imports version associated Work Items.");
		}

		protected override void Execute(string[] args, string[] input)
		{
			TFSServer server = null;
			if (Server is TFSServer)
			{
				server = (TFSServer)Server;
			}
			else
			{
				throw new System.ArgumentException("This metric is only supported for TFS repositories");
			}

			var store = server.GetService<WorkItemStore>();

			// Only work items with external links are returned, ordered by id.
			var query =
				@"
                SELECT [System.Id], [System.CreatedBy], [System.State],
                    [System.CreatedDate], [System.Description],
                    [System.Reason], [System.Title], [System.WorkItemType]
                FROM WorkItems
                WHERE [System.ExternalLinkCount] > 0
                ORDER BY [System.Id] ASC";

			var workItems = store.Query(query);

			// All earlier work items and their links are removed first, so each run rebuilds them
			// from scratch; the removal is part of the transaction, so a run that stops keeps them.
			Database.BeginTransaction();
			// Existing rows are deleted inside the transaction, so they return only when it
			// commits; a run stopped before the commit leaves the earlier rows in place.
			Database.Table<VersionToWorkItem>().Delete();
			Database.Table<Models.Metrics.WorkItem>().Delete();

			InitProgress(workItems.Count, 2);

			foreach (WorkItem item in workItems)
			{
				ExitIfCancelled(false);

				var changesets = GetChangesets(item);

				// A work item without any changeset links is neither stored nor linked.
				if (changesets.Count > 0)
				{
					var model = new Models.Metrics.WorkItem
					{
						ID = item.Id,
						Author = item.CreatedBy,
						CreationDate = item.CreatedDate,
						Title = item.Title,
						Description = item.Description,
						State = item.State,
						Reason = item.Reason,
						Type = item.Type.Name
					};

					Database.Insert(model);

					foreach (var changeset in changesets)
					{
						Database.Insert(new VersionToWorkItem
						{ Version = changeset,
						WorkItem = model.ID});
					}
				}

				UpdateProgress(2);
			}

			Database.Commit();
		}

		protected List<int> GetChangesets(WorkItem item)
		{
			var changesets = new List<int>();
			foreach (Link link in item.Links)
			{
				ExitIfCancelled(false);
				var external = link as ExternalLink;
				if (external != null)
				{
					var artifact = LinkingUtilities.DecodeUri(external.LinkedArtifactUri);
					// Only artifacts whose type is exactly "Changeset" (ordinal, case-sensitive)
					// count; their tool-specific id is parsed as an integer, so a non-numeric id
					// throws FormatException.
					if (String.Equals(artifact.ArtifactType, "Changeset", StringComparison.Ordinal))
					{
						changesets.Add(Int32.Parse(artifact.ToolSpecificId));
					}
				}
			}
			return changesets;
		}

		protected override void CreateTablesIfNecessary()
		{
			base.CreateTablesIfNecessary();
			Database.CreateTable<Models.Metrics.WorkItem>();

			// The metric row is inserted only when creating the link table returns true.
			if (Database.CreateTable<VersionToWorkItem>())
			{
				Database.Insert(new Models.Metric
				{
					ID = "M_JK2013051501",
					Name = "TFS Work Items",
					Type = Models.Metric.Types.Version,
					Description = "Version associated Work Items from a TFS repository",
					Dependencies = "D_JK2013051501"
				});
			}
		}
	}
}

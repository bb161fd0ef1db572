// Stand-in for the TFS client's WorkItemStore: the work items of the collection file.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        private readonly List<WorkItem> workItems;

        internal WorkItemStore(XElement collection)
        {
            workItems = collection.Elements("workitem").Select(w => new WorkItem(w)).ToList();
        }

        /// <summary>
        /// Answers the one query the importer sends: the work items that have external links, by
        /// id.
        /// </summary>
        public List<WorkItem> Query(string wiql)
        {
            return workItems.Where(w => w.Links.OfType<ExternalLink>().Any()).OrderBy(w => w.Id).ToList();
        }
    }
}

// Stand-in for the TFS client's WorkItem, read from a <workitem> element of the collection file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItem
    {
        public int Id { get; private set; }
        public WorkItemType Type { get; private set; }
        public string CreatedBy { get; private set; }
        public DateTime CreatedDate { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string State { get; private set; }
        public string Reason { get; private set; }
        public List<Link> Links { get; private set; }

        internal WorkItem(XElement item)
        {
            Id = (int)item.Attribute("id");
            Type = new WorkItemType { Name = (string)item.Attribute("type") };
            CreatedBy = (string)item.Attribute("createdBy");
            CreatedDate = ((DateTime)item.Attribute("createdDate")).ToUniversalTime();
            Title = (string)item.Attribute("title");
            Description = (string)item.Element("description");
            State = (string)item.Attribute("state");
            Reason = (string)item.Attribute("reason");
            // Every link is read as an ExternalLink in this stub, while the TFS client also has
            // other link kinds, such as related links and hyperlinks.
            Links = item.Elements("link").Select(l => (Link)new ExternalLink((string)l.Attribute("uri"))).ToList();
        }
    }
}

// Stand-in for the TFS client's WorkItemType: its name.
namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemType
    {
        public string Name { get; internal set; }
    }
}

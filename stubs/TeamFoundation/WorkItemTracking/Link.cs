// Stand-in for the TFS client's Link: a link of a work item.
namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public abstract class Link
    {
    }
}

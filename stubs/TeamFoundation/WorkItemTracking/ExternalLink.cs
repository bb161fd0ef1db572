// Stand-in for the TFS client's ExternalLink: a link to an artifact such as a changeset.
namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class ExternalLink : Link
    {
        public string LinkedArtifactUri { get; private set; }

        internal ExternalLink(string linkedArtifactUri)
        {
            LinkedArtifactUri = linkedArtifactUri;
        }
    }
}

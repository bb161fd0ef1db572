// Stand-in for the TFS client's ArtifactId: the parts of a vstfs:///Tool/ArtifactType/Id URI.
namespace Microsoft.TeamFoundation
{
    public class ArtifactId
    {
        public string Tool { get; set; }
        public string ArtifactType { get; set; }
        public string ToolSpecificId { get; set; }
    }
}

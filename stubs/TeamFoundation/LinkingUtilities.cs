// Stand-in for the TFS client's LinkingUtilities: decodes artifact URIs.
using System;

namespace Microsoft.TeamFoundation
{
    public static class LinkingUtilities
    {
        /// <summary>
        /// "vstfs:///VersionControl/Changeset/12" gives Tool "VersionControl", ArtifactType
        /// "Changeset" and ToolSpecificId "12".
        /// </summary>
        public static ArtifactId DecodeUri(string artifactUri)
        {
            const string scheme = "vstfs:///";
            var parts = artifactUri.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)
                ? artifactUri.Substring(scheme.Length).Split(new[] { '/' }, 3)
                : new string[0];
            if (parts.Length != 3)
            {
                throw new ArgumentException("Not an artifact URI: " + artifactUri);
            }
            return new ArtifactId { Tool = parts[0], ArtifactType = parts[1], ToolSpecificId = parts[2] };
        }
    }
}

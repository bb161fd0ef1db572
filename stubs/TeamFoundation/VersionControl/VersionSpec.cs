// Stand-in for the TFS client's VersionSpec; the server resolves each kind to a changeset number.
namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionSpec
    {
        /// <summary>
        /// The newest changeset.
        /// </summary>
        public static readonly VersionSpec Latest = new VersionSpec();

        protected VersionSpec() { }
    }
}

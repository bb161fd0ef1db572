// Stand-in for the TFS client's TfsTeamProjectCollection. The server is a plain stand-in: the
// collection URL is a local XML file (file:///…/collection.xml) read on EnsureAuthenticated.
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsTeamProjectCollection
    {
        private readonly NetworkCredential credential;
        private XElement collection;

        public Uri Uri { get; private set; }

        /// <summary>
        /// The provider is ignored in both constructors, so nothing ever prompts for a login,
        /// whereas the TFS client can ask the user through it.
        /// </summary>
        public TfsTeamProjectCollection(Uri uri, UICredentialsProvider provider)
        {
            Uri = uri;
        }

        public TfsTeamProjectCollection(Uri uri, ICredentials credentials, UICredentialsProvider provider)
        {
            Uri = uri;
            credential = credentials.GetCredential(uri, "Basic");
        }

        /// <summary>
        /// Refuses a user that the collection lists with another password.
        /// </summary>
        public void EnsureAuthenticated()
        {
            collection = XElement.Load(Uri.LocalPath);
            // Without credentials, or for a user the file does not list, nothing is checked.
            if (credential == null)
            {
                return;
            }

            var user = collection.Elements("user").FirstOrDefault(u => string.Equals((string)u.Attribute("name"), credential.UserName, StringComparison.OrdinalIgnoreCase));
            if (user != null && (string)user.Attribute("password") != credential.Password)
            {
                throw new TeamFoundationServerUnauthorizedException("TF30063: You are not authorized to access " + Uri + ".");
            }
        }

        public T GetService<T>()
        {
            if (collection == null)
            {
                EnsureAuthenticated();
            }
            if (typeof(T) == typeof(VersionControlServer))
            {
                return (T)(object)new VersionControlServer(collection);
            }
            if (typeof(T) == typeof(WorkItemStore))
            {
                return (T)(object)new WorkItemStore(collection);
            }
            throw new NotSupportedException(typeof(T).Name);
        }
    }
}

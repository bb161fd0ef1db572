// Stand-in for the TFS client's RegisteredConfigurationServer: a server registered by name.
using System;

namespace Microsoft.TeamFoundation.Client
{
    public class RegisteredConfigurationServer
    {
        public string Name { get; set; }
        public Uri Uri { get; set; }
    }
}

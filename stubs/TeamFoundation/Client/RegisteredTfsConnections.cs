// Stand-in for the TFS client's RegisteredTfsConnections: no servers are registered on this machine.
namespace Microsoft.TeamFoundation.Client
{
    public static class RegisteredTfsConnections
    {
        public static RegisteredConfigurationServer[] GetConfigurationServers()
        {
            return new RegisteredConfigurationServer[0];
        }
    }
}

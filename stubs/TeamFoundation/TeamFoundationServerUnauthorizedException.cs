// Stand-in for the TFS client's TeamFoundationServerUnauthorizedException: the server refused the user.
using System;

namespace Microsoft.TeamFoundation
{
    public class TeamFoundationServerUnauthorizedException : Exception
    {
        public TeamFoundationServerUnauthorizedException(string message) : base(message) { }
    }
}

// Stand-in for the TFS client's UICredentialsProvider: nothing here prompts, so it holds nothing.
namespace Microsoft.TeamFoundation.Client
{
    public class UICredentialsProvider
    {
    }
}

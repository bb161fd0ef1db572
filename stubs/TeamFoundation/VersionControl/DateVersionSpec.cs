// Stand-in for the TFS client's DateVersionSpec: the last changeset at or before a time.
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class DateVersionSpec : VersionSpec
    {
        public DateTime Date { get; private set; }

        public DateVersionSpec(DateTime date)
        {
            Date = date;
        }
    }
}

// Stand-in for the TFS client's ChangeType: the flags the importer reads.
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    [Flags]
    public enum ChangeType
    {
        None = 1,
        Add = 2,
        Edit = 4,
        Encoding = 8,
        Rename = 16,
        Delete = 32,
        Undelete = 64,
        Merge = 256
    }
}

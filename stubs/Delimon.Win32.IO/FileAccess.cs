// Stand-in for Delimon.Win32.IO.FileAccess: the called values, numbered as System.IO.FileAccess.
namespace Delimon.Win32.IO
{
    public enum FileAccess
    {
        Read = 1,
        Write = 2
    }
}

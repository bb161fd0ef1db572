// Stand-in for Delimon.Win32.IO.FileMode: the called values, numbered as System.IO.FileMode.
namespace Delimon.Win32.IO
{
    public enum FileMode
    {
        Create = 2,
        Open = 3
    }
}

// Stand-in for Delimon.Win32.IO.Path (long-path path API): hands each call on to System.IO.
namespace Delimon.Win32.IO
{
    public static class Path
    {
        public static string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }
    }
}

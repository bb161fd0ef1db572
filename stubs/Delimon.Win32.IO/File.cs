// Stand-in for Delimon.Win32.IO.File (long-path file API): hands each call on to System.IO.
namespace Delimon.Win32.IO
{
    public static class File
    {
        public static System.IO.FileStream Open(string path, FileMode mode, FileAccess access)
        {
            return System.IO.File.Open(path, (System.IO.FileMode)mode, (System.IO.FileAccess)access);
        }

        public static bool Exists(string path)
        {
            return System.IO.File.Exists(path);
        }

        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }
    }
}

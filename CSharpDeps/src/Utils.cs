/*
 * Normalizes a path to backslashes, drops "." segments and folds each ".." into the segment before
 * it. Example: "a/b/../c/./d" pushes a and b, the ".." pops b, then c and d are pushed, giving
 * "a\c\d".
 */
using System.Linq;
using System.Collections.Generic;

namespace CSharpDeps
{
    static class Utils
    {
        public static string NormalizePath(string path)
        {
            string[] dirs = path.Replace('/', '\\').Split('\\');
            var currentPath = new Stack<string>();

            foreach (var dir in dirs)
            {
                if (dir == ".") continue;
                // A ".." with nothing left to step back over, as in "..\Lib\Lib.csproj", is kept.
                if (dir == ".." && currentPath.Count > 0 && currentPath.Peek() != "..") currentPath.Pop();
                else currentPath.Push(dir);
            }

            // A stack enumerates newest first, so Reverse puts the segments back in path order.
            return string.Join("\\", currentPath.ToArray().Reverse());
        }
    }
}

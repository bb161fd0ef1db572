/*
 * Holds a project's path and the ordered list of its files. AddFile appends without checking for
 * duplicates.
 */
using System.Collections.Generic;

namespace CSharpDeps.Scopes
{
    public class Project
    {
        protected List<File> files = new List<File>();

        public string Path { get; set; }
        public List<File> Files { get { return files; } }

        public void AddFile(File file)
        {
            files.Add(file);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace CSharpDeps
{
    /// <summary>
    /// A .sln file with a CSharpProject for each C# project it lists.
    /// </summary>
    class Solution
    {
        public readonly string Directory;
        public readonly List<CSharpProject> Projects = new List<CSharpProject>();

        /// <summary>
        /// Project lines look like: Project("{GUID}") = "Name", "Lib\Lib.csproj", "{GUID}"; the
        /// path is relative to the .sln.
        /// </summary>
        private static readonly Regex ProjectLine = new Regex("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"[^\"]*\",\\s*\"(?<path>[^\"]*\\.csproj)\"");

        public Solution(string fileName)
        {
            var lines = File.ReadAllLines(fileName);
            if (!string.Join("\n", lines).Contains("Microsoft Visual Studio Solution File"))
            {
                throw new InvalidDataException(fileName + " is not a solution file.");
            }

            Directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            foreach (var line in lines)
            {
                var match = ProjectLine.Match(line);
                if (match.Success)
                {
                    Projects.Add(new CSharpProject(this, Utils.NormalizePath(Path.Combine(Directory, match.Groups["path"].Value))));
                }
            }
        }

        public CSharpProject GetProject(string fileName)
        {
            return Projects.Find(p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase));
        }
    }
}

/*
 * Holds a solution's path and the ordered list of its projects. AddProject appends in call order,
 * keeping any duplicates.
 */
using System.Collections.Generic;

namespace CSharpDeps.Scopes
{
    public class Solution
    {
        protected List<Project> projects = new List<Project>();

        public string Path { get; set; }
        public List<Project> Projects { get { return projects; } }

        public void AddProject(Project project)
        {
            projects.Add(project);
        }
    }
}

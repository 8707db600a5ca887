/*
 * Holds a project's uuid, href and name, and compares or merges only the name onto a local
 * Project. IsDifferentTo treats a missing local project as different. MergeOnto overwrites the
 * name and stamps LastUpdated with Timestamp.CurrentTimestamp() rather than any value from the
 * JSON.
 */
using Gemini.Models;
using Gemini.Providers;

namespace Gemini.Sync
{
    public class JsonProjectSummary
    {
        public string uuid { get;set;}
        public string href { get;set;}
        public string name { get; set; }

        public JsonProjectSummary()
        {
        }

        public bool IsDifferentTo(Project project)
        {
            if (project == null)
            {
                return true;
            }
            return name != project.Name;
        }

        /// <summary>
        /// Modifies and returns the same project instance; a null project throws
        /// NullReferenceException.
        /// </summary>
        public Project MergeOnto(Project project)
        {
            project.Name = name;
            project.LastUpdated = Timestamp.CurrentTimestamp();
            return project;
        }

        public override string ToString()
        {
            return string
               .Format("{0} uuid:{1} name:{2} href:{3}",
                    GetType(),
                    uuid ?? string.Empty,
                    name ?? string.Empty,
                    href ?? string.Empty
                );
        }
    }
}

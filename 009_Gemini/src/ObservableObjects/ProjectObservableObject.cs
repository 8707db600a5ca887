/*
 * Holds a project's uid, name, and pass, fail and total progress counts, taken from a Project when
 * constructed. Later changes to the project are not reflected, and the project must not be null.
 */
using System;
namespace Gemini.ObservableObjects
{
    using Gemini.Models;

    public class ProjectObservableObject
    {
        public String Uid { get; set; }

        public String Name { get; set; }

        public long ProgressPass { get; set; }

        public long ProgressFail { get; set; }

        public long ProgressTotal { get; set; }

        public ProjectObservableObject(Project project)
        {
            this.Uid = project.Uid;
            this.Name = project.Name;
            this.ProgressPass = project.ProgressPass;
            this.ProgressFail = project.ProgressFail;
            this.ProgressTotal = project.ProgressTotal;
        }
    }
}

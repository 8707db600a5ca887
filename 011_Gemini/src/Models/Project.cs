/*
 * Describes a project with its identity, its sync times and pass/fail counts rolled up from its
 * fiber groups. UpdateProgress recomputes the counts from scratch, and MarkUpdated stamps
 * LastUpdated. Neither method touches the sync times.
 */
using System.Collections.Generic;
using System.Linq;
using Gemini.Providers;

namespace Gemini.Models
{
    public class Project
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public long LastUpdated { get; set; }
        public long LastSyncUpTime { get; set; }
        public long LastSyncDownTime { get; set; }
        public bool Local { get; set; }

        public long ProgressPass { get; set; }
        public long ProgressFail { get; set; }
        public long ProgressTotal { get; set; }

        public void UpdateProgress(IList<FiberGroup> fiberGroups)
        {
            long pass = 0;
            long fail = 0;
            long totalFibers = 0;

            // Deleted groups are skipped. Example: groups with (pass, fail, total) of (3,1,10) and
            // a deleted (2,0,5) give 3, 1 and 10. An empty list gives zeros.
            foreach (FiberGroup fiberGroup in fiberGroups.Where(fiberGroup => !fiberGroup.Deleted))
            {
                pass += fiberGroup.ProgressPass;
                fail += fiberGroup.ProgressFail;
                totalFibers += fiberGroup.ProgressTotal;
            }

            this.ProgressPass = pass;
            this.ProgressFail = fail;
            this.ProgressTotal = totalFibers;
        }

        public void MarkUpdated()
        {
            LastUpdated = Timestamp.CurrentTimestamp();
        }

    }
}

/*
 * Mutable progress record whose public fields AtdServiceBase writes under a lock on the instance.
 * It then calls ProgressUpdated.
 */
using System;

namespace Gemini.Shared
{
    public class ReportGenerationProgress
    {
        public bool LoadingDatabase;
        public int TotalFiberGroups;
        public int FiberGroupsCompleted;

        private readonly Action<ReportGenerationProgress> ProgressUpdatedAction;

        /// <summary>
        /// The callback must not be null, because ProgressUpdated invokes it directly and passes
        /// this instance.
        /// </summary>
        public ReportGenerationProgress(Action<ReportGenerationProgress> progressUpdatedAction)
        {
            ProgressUpdatedAction = progressUpdatedAction;
        }

        public void ProgressUpdated()
        {
            ProgressUpdatedAction(this);
        }
    }
}

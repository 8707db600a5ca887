/*
 * Holds the loss and ORL loss references for one fiber and reports whether either kind is present.
 * LastUpdated is computed rather than stored. Merge replaces each list wholesale when the incoming
 * data carries entries of that kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Models
{
    public class ReferenceData
    {
        public List<LossReference> LossReferences { get; set; }

        public List<ORLLossReference> ORLLossReferences { get; set; }

        public long LastUpdated {
            get
            {
                long lastLossMeasurementTimestamp = 0;
                long lastOrlLossMeasurementTimestamp = 0;

                if (this.LossReferences != null)
                {
                    // Folds to the largest Timestamp, and an empty list yields the 0 seed.
                    lastLossMeasurementTimestamp = this.LossReferences.Aggregate(0L, (current, lossMeasurement) => Math.Max(current, lossMeasurement.Timestamp));
                }

                if (this.ORLLossReferences != null)
                {
                    lastOrlLossMeasurementTimestamp = this.ORLLossReferences.Aggregate(0L, (current, oRLLossMeasurement) => Math.Max(current, oRLLossMeasurement.Timestamp));
                }

                return Math.Max(lastLossMeasurementTimestamp, lastOrlLossMeasurementTimestamp);
            }
            // Assignments are discarded, so the value always comes from the lists.
            private set { }
        }

        public bool HasOlts()
        {
            return LossReferences != null && LossReferences.Count > 0;
        }

        public bool HasORL()
        {
            return ORLLossReferences != null && ORLLossReferences.Count > 0;
        }

        public bool HasReference()
        {
            return HasOlts() || HasORL();
        }

        public void Merge(ReferenceData data)
        {
            if (data.HasOlts())
            {
                // The incoming list is taken as is, not combined element by element. Example: if
                // this holds both kinds and data holds only ORL references, the loss references
                // stay and the ORL ones are replaced.
                LossReferences = data.LossReferences;
            }

            if (data.HasORL())
            {
                ORLLossReferences = data.ORLLossReferences;
            }
        }
    }
}

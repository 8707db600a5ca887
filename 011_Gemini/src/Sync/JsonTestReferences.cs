/*
 * Mirrors a Reference for JSON sync: fiber id, fiber group uuid and timestamp, plus the loss and
 * ORL reference lists of its ReferenceData under the JSON names mismatchLossMeasurements and
 * mismatchORLLossMeasurements. The constructor leaves both lists null when the reference has no
 * data and replaces an empty list with null, so after construction each list is null or non-empty.
 * ToReference goes the other way, parsing the fiber id back to a long and attaching the given
 * project uuid.
 */
using System.Collections.Generic;
using System.Linq;
using Gemini.Models;

namespace Gemini.Sync
{
    public class JsonTestReferences
    {
        public string fiberId { get; set; }
        public string fiberGroupUuid { get; set; }
        public long lastUpdated { get; set; }

        public List<JsonLossReference> mismatchLossMeasurements { get; set; }
        public List<JsonORLLossReference> mismatchORLLossMeasurements { get; set; }

        public JsonTestReferences() { }

        public JsonTestReferences(Reference references, long changedSince)
        {
            // Fiber is written as text and read back by long.Parse in ToReference, so 12 becomes
            // "12" and returns as 12.
            fiberId = references.Fiber.ToString();
            fiberGroupUuid = references.FiberGroupUid;
            lastUpdated = references.LastUpdated;
            ReferenceData refData = references.Data;
            // Without reference data only the identity fields are sent and both measurement lists
            // stay null.
            if (refData == null)
            {
                return;
            }
            if (refData.LossReferences != null)
            {
                mismatchLossMeasurements = new List<JsonLossReference>(
                    refData.LossReferences.Select(lossReference => new JsonLossReference(lossReference, lossReference.Length)));
            }
            // An empty source list becomes null rather than an empty JSON array, so a receiver
            // sees no list at all; the ORL list gets the same treatment.
            if (refData.LossReferences != null && mismatchLossMeasurements.Count == 0)
            {
                mismatchLossMeasurements = null;
            }

            // HasORL gates the ORL list; when it is true, ORLLossReferences must be non-null or
            // the Select throws.
            if (refData.HasORL())
            {
                mismatchORLLossMeasurements = new List<JsonORLLossReference>(
                        refData.ORLLossReferences.Select(orlMeasurement => new JsonORLLossReference(orlMeasurement)));
            }
            if (refData.HasORL() && mismatchORLLossMeasurements.Count == 0)
            {
                mismatchORLLossMeasurements = null;
            }

        }

        public Reference ToReference(string projectUuid)
        {
            var reference = new Reference();
            // long.Parse throws FormatException for non-numeric text and ArgumentNullException
            // when fiberId is null.
            reference.Fiber = long.Parse(fiberId);
            reference.FiberGroupUid = fiberGroupUuid;
            reference.ProjectUid = projectUuid;
            // Data is always created, so a reference from JSON without lists still has an empty
            // ReferenceData instead of null; each list is filled only when present in the JSON.
            reference.Data = new ReferenceData();
            reference.LastUpdated = lastUpdated;
            
            if (mismatchLossMeasurements != null)
            {
                reference.Data.LossReferences = new List<LossReference>(
                    mismatchLossMeasurements.Select(measurement => measurement.ToLossReference()));
            }

            if (mismatchORLLossMeasurements != null)
            {
                reference.Data.ORLLossReferences = new List<ORLLossReference>(
                    mismatchORLLossMeasurements.Select(orl => orl.ToOrlLossReference()));
            }

            return reference;
        }

        public override string ToString()
        {
            // A null list prints as the marker "NULL!!!" to tell it apart from an empty one, which
            // prints as nothing.
            var mismatchedLossMeasurementsString = mismatchLossMeasurements == null
                                            ? "NULL!!!"
                                            : string.Join("\n\t\t\t",mismatchLossMeasurements.Select(i => i.ToString()).ToArray());

                var mismatchedOrlLossMeasurementsString = mismatchORLLossMeasurements == null
                                            ? "NULL!!!"
                                            : string.Join("\n\t\t\t",mismatchORLLossMeasurements.Select(i => i.ToString()).ToArray());

                return string.Format("{0} fiberGroupUuid:{1} fiberId:{2}",
                        GetType(),
                        fiberGroupUuid ?? string.Empty,
                        fiberId ?? string.Empty)
                    + string.Format("lastUpdated:{0}\n\t\t\tmismatchedLossMeasurements:\n\t\t\t{1}\n\t\t\tmismatchedOrlLossMeasurements:\n\t\t\t{2}",
                        lastUpdated,
                        mismatchedLossMeasurementsString,
                        mismatchedOrlLossMeasurementsString);
        }
    }
}

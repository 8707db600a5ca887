/*
 * Picks or combines OLTS references from a collection. References are picked by newest timestamp,
 * by loss or ORL referencing method, or as the first one that supports a test method. The two
 * BuildReferenceDataForTests overloads merge matching references into one that covers a set of
 * test methods or test-type flags.
 */
using System.Collections.Generic;
using System.Linq;
using LANLADOR.Foundation.Common;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Olts;

namespace Gemini.Shared
{
    public static class OltsReferenceDataExtensions
    {
        /// <summary>
        /// The comparison is strict, so a reference stamped DateTime.MinValue is never picked and a
        /// tie keeps the earlier reference in enumeration order. An empty collection gives null.
        /// </summary>
        public static OltsReferenceData GetMostRecent(this IEnumerable<OltsReferenceData> references)
        {
            if (references == null)
            {
                return null;
            }
            OltsReferenceData retRef = null;
            var retDt = System.DateTime.MinValue;
            foreach (var r in references)
            {
                if (r.ReferenceTimeStamp > retDt)
                {
                    retRef = r;
                    retDt = r.ReferenceTimeStamp;
                }
            }
            return retRef;
        }

        /// <summary>
        /// Returns the last matching reference in enumeration order, not the first.
        /// </summary>
        public static OltsReferenceData GetLossReference(this IEnumerable<OltsReferenceData> references)
        {
            if (references == null)
            {
                return null;
            }
            OltsReferenceData retRef = null;
            foreach (var r in references)
            {
                if (r.ReferencingMethod.IsLossReference)
                {
                    retRef = r;
                }
            }
            return retRef;
        }

        /// <summary>
        /// Like GetLossReference: the last reference whose method is an ORL reference wins.
        /// </summary>
        public static OltsReferenceData GetOrlReference(this IEnumerable<OltsReferenceData> references)
        {
            if (references == null)
            {
                return null;
            }
            OltsReferenceData retRef = null;
            foreach (var r in references)
            {
                if (r.ReferencingMethod.IsOrlReference)
                {
                    retRef = r;
                }
            }
            return retRef;
        }

        /// <summary>
        /// Obsolete references are culled first, and then the first remaining reference whose
        /// methods support tm is returned.
        /// </summary>
        public static OltsReferenceData GetReferenceForTest(this IEnumerable<OltsReferenceData> references, TestMethod tm)
        {
            if (tm == null)
            {
                return null;
            }
            references = OltsReferenceData.CullObsoleteReferences(references);

            foreach (var r in references)
            {
                if (tm.IsSupportedBy(r.GetReferencingMethods()))
                {
                    return r;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when testMethods is null, empty, or has null as its first element.
        /// </summary>
        public static OltsReferenceData BuildReferenceDataForTests(this IEnumerable<OltsReferenceData> references,
                                                                   IEnumerable<TestMethod> testMethods, bool returnPartial = false)
        {
            if (testMethods == null)
            {
                return null;
            }
            if (!testMethods.Any())
            {
                return null;
            }
            if (testMethods.ElementAt(0) == null)
            {
                return null;
            }

            var testMethodsList = testMethods.ToList();
            references = OltsReferenceData.CullObsoleteReferences(references);
            // Merging starts from a new empty reference, and each supporting reference is merged
            // once for every method it supports.
            var retRefs = new OltsReferenceData();
            var count = 0;
            var covered = new bool[testMethodsList.Count];

            foreach (var r in references)
            {
                for (var i = 0; i < testMethodsList.Count; i++)
                {
                    var t = testMethodsList[i];
                    if (t == null)
                    {
                        LANLADOR.Foundation.Common.Logger.GetLogger().Log("Null test method in BuildReferenceDataForTests. This should never happen");
                        continue;
                    }
                    if (!t.IsSupportedBy(r.GetReferencingMethods()))
                    {
                        continue;
                    }
                    // count goes up once for each method in the list the first time a reference
                    // supports it, so only full coverage passes the check below.
                    if (!covered[i])
                    {
                        covered[i] = true;
                        count++;
                    }
                    retRefs = retRefs.MergeReferenceData(r);
                }
            }
            // For example, three methods with references that cover only two give count 2, which
            // is below 3. The result is then null unless returnPartial is set, in which case the
            // partial merge is returned.
            if (count >= testMethodsList.Count)
            {
                return retRefs;
            }
            // Both operands are bools, so & gives the same result as && here.
            if (count >= 1 & returnPartial)
            {
                return retRefs;
            }
            return null;
        }

        /// <summary>
        /// The Olts or Length flag asks for the loss reference and the Orl flag asks for the ORL
        /// reference. When both are found they are merged, with the loss reference as the base.
        /// </summary>
        public static OltsReferenceData BuildReferenceDataForTests(this IEnumerable<OltsReferenceData> references,
                                                               TestTypes testTypes, bool returnPartial = false)
        {
            OltsReferenceData lossRef = null;
            OltsReferenceData orlRef = null;

            var refList = references.ToList();

            if ((testTypes & TestTypes.Olts) != 0 || (testTypes & TestTypes.Length) != 0)
            {
                lossRef = refList.GetLossReference();
            }
            if ((testTypes & TestTypes.Orl) != 0)
            {
                orlRef = refList.GetOrlReference();
            }
            if (lossRef == null && orlRef == null)
            {
                return null;
            }
            if (lossRef != null && orlRef == null)
            {
                return lossRef;
            }
            if (orlRef != null && lossRef == null)
            {
                return orlRef;
            }

            return lossRef.MergeReferenceData(orlRef);
        }
    }
}

/*
 * Helpers over IReferencedDevice that list the test methods without a reference on an engine and
 * assemble one combined reference for a set of test methods.
 */
using System.Collections.Generic;
using Gemini.Models;
using Gemini.Models.Constants;

namespace Gemini.Shared
{
    public static class ReferencedDeviceExtensions
    {
        /// <summary>
        /// Returns null, not an empty list, when every method has a reference or tms is null, so
        /// callers must check for null. On ReferencedDevice with continuous archiving on, each
        /// check reloads the archive.
        /// </summary>
        public static IList<TestMethod> GetTestsNotReferenced(this IReferencedDevice device, int engineIndex,
                                                              IEnumerable<TestMethod> tms)
        {
            if (tms == null)
            {
                return null;
            }
            IList<TestMethod> retListOfTests = null;
            foreach (var tm in tms)
            {
                if (!device.HasReferenceData(engineIndex, tm))
                {
                    if (retListOfTests == null)
                    {
                        retListOfTests = new List<TestMethod>();
                    }
                    retListOfTests.Add(tm);
                }
            }
            return retListOfTests;
        }

        /// <summary>
        /// The returnPartial default is false, so this returns null unless the engine's references
        /// cover every method.
        /// </summary>
        public static OltsReferenceData RetrieveReferenceDataForEngine(this IReferencedDevice device, int engineIndex, IEnumerable<TestMethod> testMethods)
        {
            var retData = device.GetReferenceData(engineIndex).BuildReferenceDataForTests(testMethods);
            return retData;
        }
    }
}

/*
 * Extension methods that ask a FiberGroup whether it has a test setup of a given type. The Has
 * methods return false for a null group instead of throwing. GetCertOrOltsTestSetup picks one
 * setup and prefers certification over OLTS.
 */
using System;
using System.Linq;
using Gemini.Models;
using Gemini.Models.Constants;

namespace Gemini.Shared
{
    public static class FiberGroupExtensions
    {
        public static bool HasOlts(this FiberGroup fiberGroup)
        {
            return HasTestType(fiberGroup, TestType.OLTS);
        }

        public static bool HasCert(this FiberGroup fiberGroup)
        {
            return HasTestType(fiberGroup, TestType.CERTIFICATION);
        }

        public static bool HasEFI(this FiberGroup fiberGroup)
        {
            return HasTestType(fiberGroup, TestType.EFI);
        }

        public static bool HasAnyTestSetup(this FiberGroup fiberGroup)
        {
            return fiberGroup != null && fiberGroup.TestSetups.Any();
        }

        /// <summary>
        /// Certification is tried first, then OLTS. The result is null when the group is null or
        /// has neither setup, and any exception from GetTestSetup is swallowed and reported as
        /// null.
        /// </summary>
        public static TestSetup GetCertOrOltsTestSetup(this FiberGroup fiberGroup)
        {
            try
            {
                return fiberGroup?.GetTestSetup(TestType.CERTIFICATION) ??
                        fiberGroup?.GetTestSetup(TestType.OLTS) ?? null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shared check behind HasOlts, HasCert and HasEFI: a null group or a missing setup of that
        /// type gives false.
        /// </summary>
        private static bool HasTestType(this FiberGroup fiberGroup, TestType testType)
        {
            return fiberGroup != null && fiberGroup.GetTestSetup(testType) != null;
        }
    }
}

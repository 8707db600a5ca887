/*
 * Holds a test configuration and decides, from a ResultData, whether a fiber's test is complete
 * and whether it failed. IsComplete and IsFailed first branch on the test type (EFI, OLTS or
 * certification), then on the RunOLTSTest and RunORLTest flags. They delegate to the Has methods
 * of ResultData and to the Passes method of the given limits. A setup whose type is none of these
 * three counts as neither complete nor failed. Equality and hashing use Uid only.
 */
using Gemini.Models.Constants;
using Gemini.Providers;
using System.Collections.Generic;
using System;

namespace Gemini.Models
{
    public class TestSetup
    {
        public string Uid { get; set; }
        public long LastUpdated { get; set; }
        public bool Local { get; set; }
        public string Name { get; set; }
        public TestType Type { get; set; }
        public FiberMode FiberMode { get; set; }
        public string Description { get; set; }
        public TestMethod TestMethod { get; set; }
        public long? LoopSize { get; set; }
        public Direction Direction { get; set; }
        public string LimitId { get; set; }
        public EfiStandard EfiRule { get; set; }
        public EfiEnd EfiEnds { get; set; }
        public PairMode PairMode { get; set; }
        public bool Archived { get; set; }
        public bool RunOLTSTest { get; set; }
        public bool RunORLTest { get; set; }
        public string OrlLimitId { get; set; }

        /// <summary>
        /// Adds one entry per enabled kind, OLTS first and then ORL. The OLTS entry is the
        /// configured TestMethod even when that is null. With neither flag set, the list is empty.
        /// </summary>
        public IList<TestMethod> GetTestMethods()
        {
            var result = new List<TestMethod>();
            if (this.RunOLTSTest)
            {
                result.Add(TestMethod);
            }

            if (this.RunORLTest)
            {
                result.Add(TestMethod.ORL);
            }

            return result;
        }

        public bool IsComplete(ResultData data)
        {
            if (IsEfi())
            {
                return IsEfiComplete(data);
            }

            if (IsOlts())
            {
                return IsOltsComplete(data);
            }

            // Reached only for types other than EFI and OLTS. It gives false when the type is not
            // certification either.
            return IsOltsCert() && IsCertComplete(data);
        }

        public bool IsFailed(Limit limit, Limit orlLimit, FiberGroup fiberGroup, ResultData data)
        {
            if (IsEfi())
            {
                return IsEfiFailed(data);
            }

            if (IsOlts())
            {
                var failed = false;
                if (RunORLTest)
                {
                    failed = IsOrlFailed(orlLimit, fiberGroup, data);
                }

                // The ORL limit is consulted only when RunORLTest is set, while the loss limit is
                // checked regardless of RunOLTSTest.
                return failed || IsOltsFailed(limit, fiberGroup, data);
            }

            if (IsOltsCert())
            {
                var failed = false;
                if (RunORLTest)
                {
                    failed = IsOrlFailed(orlLimit, fiberGroup, data);
                }

                return failed || IsOltsCertFailed(limit, fiberGroup, data);
            }

            return false;
        }

        public bool IsEfi()
        {
            return Type == TestType.EFI;
        }

        public bool IsOlts()
        {
            return Type == TestType.OLTS;
        }

        public bool IsOltsCert()
        {
            return Type == TestType.CERTIFICATION;
        }

        public bool IsLoss()
        {
            return IsOlts() || IsOltsCert();
        }

        public bool IsOltsComplete(ResultData data)
        {
            // Starts true, and each enabled kind must be present, so with both flags off the check
            // passes. Example: with RunORLTest on, RunOLTSTest off and ORL data present, the
            // result is true.
            var result = true;

            if (RunORLTest)
            {
                result &= data.HasORL();
            }

            if (RunOLTSTest)
            {
                result &= data.HasOlts();
            }

            return result;

        }

        public bool IsCertComplete(ResultData data)
        {
            var result = true;

            if (RunORLTest)
            {
                result &= data.HasORL();
            }

            if (RunOLTSTest)
            {
                result &= data.HasOlts();
            }

            return result;
        }

        public bool IsOltsFailed(Limit limit, FiberGroup fiberGroup, ResultData data)
        {
            // A missing limit leaves nothing to fail against, so the fiber is not failed. Missing
            // loss data also reads as not failed, because IsOltsComplete judges completeness
            // separately.
            if (limit == null)
            {
                return false;
            }

            return (data.HasOlts() && !limit.Passes(data, fiberGroup));
        }

        public bool IsOltsCertFailed(Limit limit, FiberGroup fiberGroup, ResultData data)
        {
            if (limit == null)
            {
                return false;
            }

            return (data.HasOlts() && !limit.Passes(data, fiberGroup));

        }

        public bool IsOrlFailed(Limit orlLimit, FiberGroup fiberGroup, ResultData data)
        {
            if (orlLimit == null)
            {
                return false;
            }

            return data.HasORL() && !orlLimit.Passes(data, fiberGroup);
        }

        public bool IsEfiComplete(ResultData data)
        {
            // EfiEnd has no equality override, so these comparisons depend on EfiEnds being one of
            // the shared instances that EfiEnd.ForId returns. BOTH, and also a null EfiEnds, fall
            // through to requiring both ends.
            if (EfiEnds == EfiEnd.MAIN)
            {
                return data.HasMainEfi();
            }

            if (EfiEnds == EfiEnd.REMOTE)
            {
                return data.HasRemoteEfi();
            }

            return (data.HasMainEfi() && data.HasRemoteEfi());
        }

        public bool IsEfiFailed(ResultData data)
        {
            // An end without a measurement cannot fail, so a missing end never makes the result
            // fail.
            var main = (data.HasMainEfi() && (data.MainEfiMeasurement.HasFailed()));
            var remote = (data.HasRemoteEfi() && (data.RemoteEfiMeasurement.HasFailed()));
            return main || remote;
        }

        public static TestSetup CreateTestSetup()
        {
            // New setups are local, OLTS and single-mode. Direction, method, limits and both run
            // flags stay unset or false until configured.
            return new TestSetup
            {
                Uid = ClientUidFactory.Uid(),
                LastUpdated = Timestamp.CurrentTimestamp(),
                Local = true,
                Type = TestType.OLTS,
                FiberMode = FiberMode.SINGLEMODE,
                Archived = false
            };
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var ts = obj as TestSetup;
            if (ts == null)
            {
                return false;
            }
            // CompareOrdinal treats two null Uids as equal.
            return (string.CompareOrdinal(this.Uid, ts.Uid) == 0);
        }

        public override int GetHashCode()
        {
            // Uid must be set before the setup is hashed, for example when it is used as a
            // dictionary key.
            return this.Uid.GetHashCode();
        }
    }
}

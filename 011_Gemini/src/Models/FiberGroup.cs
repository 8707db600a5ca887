using Gemini.Models.Constants;
using Gemini.Providers;
using Gemini.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Models
{
    public class FiberGroup
    {
        private const string POLARITY_NONE = "None";
        /// <summary>
        /// Resolved once when the type is first used, so the service locator must be configured
        /// before any FiberGroup is touched.
        /// </summary>
        private static ITranslationService _translator = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITranslationService>();

        public string Name { get; set; }
        public string Uid { get; set; }
        public string ProjectUid { get; set; }
        public long LastUpdated { get; set; }
        public FiberType FiberType { get; set; }
        public long StartFiber { get; set; }
        public long FiberCount { get; set; }
        /// <summary>
        /// Inclusive range end: StartFiber 1 with FiberCount 12 gives EndFiber 12; a count of 0
        /// gives an end below the start.
        /// </summary>
        public long EndFiber { get { return StartFiber + FiberCount - 1; } }
        public String End1Connector { get; set; }
        public String End2Connector { get; set; }
        public String End1Name { get; set; }
        public String End2Name { get; set; }
        public string MpoPolarity { get; set; }
        public long ConnectionCount { get; set; }
        public long SpliceCount { get; set; }
        public long ProgressPass { get; set; }
        public long ProgressFail { get; set; }
        public long ProgressTotal { get; set; }
        public bool Deleted { get; set; }
        public IList<TestSetup> TestSetups { get; set; }

        public FiberGroup()
        {
            TestSetups = new List<TestSetup>();
        }

        /// <summary>
        /// Attempts to find the TestSetup the of this FiberGroup that corresponds to
        /// the specified type.
        /// </summary>
        /// <param name="type">The type of test.</param>
        /// <returns>The TestSetup.</returns>
        public TestSetup GetTestSetup(TestType type)
        {
            // Returns the first setup of that type, or null when none exists.
            return TestSetups.FirstOrDefault(x => x.Type == type);
        }

        /// <summary>
        /// Returns whether or not this has an Olts or Certification TestSetup.
        /// </summary>
        /// <returns>Whether or not this has a loss TestSetup type.</returns>
        public bool HasLossTestSetup()
        {
            bool has = false;
            if (TestSetups != null && TestSetups.Count > 0)
            {
                foreach (TestSetup ts in TestSetups)
                {
                    if (ts.Type == TestType.CERTIFICATION || ts.Type == TestType.OLTS)
                    {
                        has = true;
                        break;
                    }
                }
            }
            return has;
        }

        /// <summary>
        /// Determines whether this FiberGroup has different contents to another FiberGroup,
        /// including the test setups it holds.
        /// </summary>
        /// <param name="fiberGroup"></param>
        /// <returns></returns>
        public bool HasDifferentContentTo(FiberGroup fiberGroup)
        {
            // Setups are compared by Uid only, ignoring order; TestSetups must not be null on
            // either group.
            List<String> setupUidsThis = (from setup in this.TestSetups
                                          select setup.Uid).ToList();
            List<String> setupUidsOther = (from setup in fiberGroup.TestSetups
                                           select setup.Uid).ToList();
            bool testSetupEquals = setupUidsThis.OrderBy(t => t).SequenceEqual(setupUidsOther.OrderBy(t => t));

            return ConnectionCount != fiberGroup.ConnectionCount ||
                Deleted != fiberGroup.Deleted ||
                End1Connector != fiberGroup.End1Connector ||
                End2Connector != fiberGroup.End2Connector ||
                End1Name != fiberGroup.End1Name ||
                End2Name != fiberGroup.End2Name ||
                FiberCount != fiberGroup.FiberCount ||
                FiberType != fiberGroup.FiberType ||
                MpoPolarity != fiberGroup.MpoPolarity ||
                LastUpdated != fiberGroup.LastUpdated ||
                Name != fiberGroup.Name ||
                SpliceCount != fiberGroup.SpliceCount ||
                StartFiber != fiberGroup.StartFiber ||
                !testSetupEquals;
        }

        public bool IsMpo()
        {
            return !string.IsNullOrEmpty(MpoPolarity) && MpoPolarity != POLARITY_NONE;
        }

        /// <summary>
        /// Calculate the starting fiber and count of fibers
        /// from the string version of the start and end fibers.
        /// </summary>
        /// <param name="text">Start fiber as a string.</param>
        /// <param name="text2">End fiber as a string</param>
        /// <returns>Tuple containing the starting fiber and count of fibers.</returns>
        public static Tuple<long, long> CalculateStartAndCount(string text, string text2)
        {
            long start;
            long end;
            // Accepts the ends in either order: "24" and "13" give start 13, count 12. Unparsable
            // input returns (-1, -1).
            if (long.TryParse(text, out start) && long.TryParse(text2, out end))
            {
                long minimum = Math.Min(start, end);
                long count = Math.Abs(Math.Max(start, end) - minimum + 1);
                return new Tuple<long, long>(minimum, count);
            }
            else
            {
                return new Tuple<long, long>(-1, -1);
            }
        }

        public long ClampFiberToRange(long fiber)
        {
            return ClampFiberToRange(fiber, 1);
        }

        /// <summary>
        /// Clamps a given fiber to the range [StartFiber, EndFiber] if it is not already,
        /// never returning less than 1.
        /// </summary>
        /// <param name="fiber">The fiber tobe clamped.</param>
        /// <param name="engines">Not used.</param>
        /// <returns>The clamped fiber.</returns>
        public long ClampFiberToRange(long fiber, int engines)
        {
            // Example with StartFiber 5 and FiberCount 4: fiber 2 gives 5, fiber 20 gives 8. The
            // outer Max keeps results at 1 or more even when StartFiber is 0 or negative.
            return Math.Max(Math.Min(Math.Max(StartFiber, fiber), EndFiber), 1);
        }

        public string GetFiberTypeId()
        {
            if (FiberType == null)
            {
                return null;
            }

            return FiberType.Id;
        }

        /// <summary>
        /// Clone another fiber group.
        /// </summary>
        /// <param name="other">A fiber group to create a new one from.</param>
        /// <returns>a fiber group clone of another one.</returns>
        public static FiberGroup CloneFiberGroup(FiberGroup other)
        {
            FiberGroup fiberGroup = new FiberGroup();
            // A clone gets a new Uid and timestamp, and its TestSetups, Deleted flag, connector
            // fields and progress counters are not copied.
            fiberGroup.Uid = ClientUidFactory.Uid();
            fiberGroup.LastUpdated = Timestamp.CurrentTimestamp();
            fiberGroup.Name = other.Name;
            fiberGroup.ProjectUid = other.ProjectUid;
            fiberGroup.StartFiber = other.StartFiber;
            fiberGroup.FiberCount = other.FiberCount;
            fiberGroup.MpoPolarity = other.MpoPolarity;
            fiberGroup.End1Name = other.End1Name;
            fiberGroup.End2Name = other.End2Name;
            fiberGroup.FiberType = other.FiberType;
            fiberGroup.ConnectionCount = other.ConnectionCount;
            fiberGroup.SpliceCount = other.SpliceCount;
            return fiberGroup;
        }

        /// <summary>
        /// Create a default fiber group.
        /// </summary>
        /// <param name="project">The project to which this fiber group will belong.</param>
        /// <returns>A fiber group.</returns>
        public static FiberGroup CreateFiberGroup(Project project)
        {
            return CreateFiberGroup(project == null ? null : project.Uid);
        }

        /// <summary>
        /// Create a default fiber group.
        /// </summary>
        /// <param name="projectId">The project id of the project to which this fiber group will belong.</param>
        /// <returns>A fiber group.</returns>
        public static FiberGroup CreateFiberGroup(string projectId)
        {
            FiberGroup fiberGroup = new FiberGroup();
            fiberGroup.Uid = ClientUidFactory.Uid();
            fiberGroup.LastUpdated = Timestamp.CurrentTimestamp();
            fiberGroup.ProjectUid = projectId;
            fiberGroup.StartFiber = 1;
            // Defaults: fibers 1 to 12, no MPO polarity, OS1 fiber, two connections and no
            // splices.
            fiberGroup.FiberCount = 12;
            fiberGroup.MpoPolarity = POLARITY_NONE;
            fiberGroup.End1Name = _translator.GetText(TranslationKeys.Key.TRANSLATION_END1);
            fiberGroup.End2Name = _translator.GetText(TranslationKeys.Key.TRANSLATION_END2);
            fiberGroup.FiberType = FiberType.OS1;
            fiberGroup.ConnectionCount = 2;
            fiberGroup.SpliceCount = 0;
            return fiberGroup;
        }

        /// <summary>
        /// Returns whether the directional setting of this FiberGroup is bidirectional.
        /// All FiberTypes other than POF should be bidirectional, but this test is currently
        /// based on whether the TestSetup is BIDIRECTIONAL or UNIDIRECTIONAL. In the latter case,
        /// the Main end is considered to be the single transmit end and the Remote is
        /// the single receive end.
        /// </summary>
        /// <returns>True if this is a BIDIRECTIONAL else FALSE.</returns>
        public bool IsBidirectionalTest()
        {
            // Certification takes precedence over OLTS here, while Limit looks up OLTS first; with
            // no loss setup the test counts as bidirectional.
            TestSetup testSetup = GetTestSetup(TestType.CERTIFICATION) ?? GetTestSetup(TestType.OLTS);
            return testSetup == null || testSetup.Direction == Direction.BIDIRECTIONAL;
        }
    }

}

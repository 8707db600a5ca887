/*
 * Flat serialization form of TestSetup, in which every constant-valued property is reduced to its
 * string Id. The constructor flattens a TestSetup. ToTestSetup rebuilds one by passing each Id to
 * the matching ForId lookup, so a round trip gives back the shared constant instances. Ids that
 * are null or empty are skipped on the way back and leave the property null. The exception is
 * testType, which is always passed to TestType.ForId. How unknown Ids come back depends on the
 * lookup: Direction and EfiEnd give null, while EfiStandard gives NONE.
 */
using System;

namespace Gemini.Models.SerializationModels
{
    public class JsonTestSetup
    {
        public string uuid { get; set; }
        public long lastUpdated { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string fiberMode { get; set; }
        public string testType { get; set; }
        public string rule { get; set; }
        public string limitId { get; set; }
        public string direction { get; set; }
        public string ends { get; set; }
        public string testMethod { get; set; }
        public long? loopSize { get; set; }
        public string pairMode { get; set; }
        public bool archived { get; set; }
        public bool runORLTest { get; set; }
        public bool runOLTSTest { get; set; }
        public string orlLimitId { get; set; }

        public JsonTestSetup() { }

        public JsonTestSetup(TestSetup testSetup)
        {
            uuid = testSetup.Uid;
            lastUpdated = testSetup.LastUpdated;
            // Type is null-guarded like the other constant fields, so a setup
            // without a type leaves testType null.
            testType = testSetup.Type?.Id;
            name = testSetup.Name;
            description = testSetup.Description;
            archived = testSetup.Archived;
            runORLTest = testSetup.RunORLTest;
            runOLTSTest = testSetup.RunOLTSTest;
            orlLimitId = testSetup.OrlLimitId;

            // A null constant leaves the matching string null, and ToTestSetup later skips it.
            if (testSetup.FiberMode != null)
            {
                fiberMode = testSetup.FiberMode.Id;
            }

            if (testSetup.EfiRule != null)
            {
                rule = testSetup.EfiRule.Id;
            }

            limitId = testSetup.LimitId;

            if (testSetup.Direction != null)
            {
                // A REMOTE2MAIN direction still round-trips, because Direction.ForId resolves its
                // "RemoteToMain" Id through its fallback.
                direction = testSetup.Direction.Id;
            }

            if (testSetup.EfiEnds != null)
            {
                ends = testSetup.EfiEnds.Id;
            }

            if (testSetup.TestMethod != null)
            {
                testMethod = testSetup.TestMethod.Id;
            }

            loopSize = testSetup.LoopSize;

            if (testSetup.PairMode != null)
            {
                pairMode = testSetup.PairMode.Id;
            }
        }

        public TestSetup ToTestSetup()
        {
            // Defaults to a non-local setup.
            return ToTestSetup(false);
        }

        public TestSetup ToTestSetup(bool local)
        {
            var result = new TestSetup();

            result.Uid = uuid;
            result.LastUpdated = lastUpdated;
            result.Local = false;
            result.Type = Constants.TestType.ForId(testType);
            result.Name = name;
            result.Description = description;
            result.RunORLTest = runORLTest;
            result.RunOLTSTest = runOLTSTest;
            result.OrlLimitId = orlLimitId;
            if (!string.IsNullOrEmpty(fiberMode))
            {
                result.FiberMode = FiberMode.ForId(fiberMode);
            }

            if (!string.IsNullOrEmpty(rule))
            {
                // An unknown rule Id yields EfiStandard.NONE rather than null.
                result.EfiRule = Constants.EfiStandard.ForId(rule);
            }
            result.LimitId = limitId;
            if (!string.IsNullOrEmpty(direction))
            {
                result.Direction = Constants.Direction.ForId(direction);
            }

            if (!string.IsNullOrEmpty(ends))
            {
                result.EfiEnds = Constants.EfiEnd.ForId(ends);
            }

            if (!string.IsNullOrEmpty(testMethod))
            {
                result.TestMethod = Constants.TestMethod.ForId(testMethod);
            }

            // Copied as is, so a missing loop size stays null.
            result.LoopSize = loopSize;

            if (!string.IsNullOrEmpty(pairMode))
            {
                result.PairMode = Constants.PairMode.ForId(pairMode);
            }

            result.Archived = archived;
            result.Local = local;

            return result;
        }

        public override string ToString()
        {
            // Null strings print as empty. The fields limitId, orlLimitId, loopSize and pairMode
            // are not included.
            return $"{GetType()} uuid:{uuid ?? string.Empty} name:{name ?? string.Empty} description:{description ?? string.Empty} archived:{archived} lastUpdated:{lastUpdated} runOLTSTest:{runOLTSTest} runORLTest:{runORLTest} direction:{direction ?? string.Empty} ends:{ends ?? string.Empty} fiberMode:{fiberMode ?? string.Empty} testType:{testType ?? string.Empty} testMethod:{testMethod ?? string.Empty} rule:{rule ?? string.Empty}";
        }
    }
}

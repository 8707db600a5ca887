/*
 * Links a fiber group to a test setup by their uid strings, which only the constructor sets; Id
 * stays freely settable.
 */
namespace Gemini.Repository
{
    public class FiberGroupTestSetup : IFiberGroupTestSetup
    {
        public long Id { get; set; }
        public string FiberGroupUid { get; protected internal set; }
        public string TestSetupUid { get; protected internal set; }

        public FiberGroupTestSetup(string fiberGroupUid, string testSetupUid)
        {
            FiberGroupUid = fiberGroupUid;
            TestSetupUid = testSetupUid;
        }
    }
}

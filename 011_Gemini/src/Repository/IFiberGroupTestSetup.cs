/*
 * Link record pairing a FiberGroupUid with a TestSetupUid; only Id is settable.
 */
namespace Gemini.Repository
{
    public interface IFiberGroupTestSetup
    {
        long Id { get; set; }
        string FiberGroupUid { get; }
        string TestSetupUid { get; }
    }
}

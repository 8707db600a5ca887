/*
 * Common shape of a test setup: name, description and archived flag, with the fiber mode and the
 * test type each stored as an object alongside its id string.
 */
namespace LANLADOR.AppShell.DAL.DataStorage.Interfaces
{
    public interface ITestSetupBase
    {
        bool Archived { get; set; }
        string Description { get; set; }
        FiberMode FiberMode { get; set; }
        string FiberModeId { get; set; }
        string Name { get; set; }
        ITestType TestType { get; set; }
        string TestTypeId { get; set; }
    }
}

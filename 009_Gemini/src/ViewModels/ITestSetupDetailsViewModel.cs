/*
 * View model contract whose GetData loads test setup details.
 */
namespace Gemini.ViewModels
{
    public interface ITestSetupDetailsViewModel
    {
        void GetData();
    }
}

/*
 * View contract that fills in a test setup and validates the user's input.
 */
namespace Gemini.Views.TestSetups
{
    public interface ITestSetupView
    {
        void PopulateTestSetup(Gemini.Models.TestSetup testSetup);

        bool IsValid();
    }
}

using Gemini.ViewModels;

namespace Gemini.Fragments.SetupTest
{
    /// <summary>
    /// Shows the details of one certification test setup, which are those of an OLTS setup.
    /// </summary>
    public class TestSetupDetailsFragmentCert : TestSetupDetailsFragmentOlts
    {
        public TestSetupDetailsFragmentCert(TestSetupDetailsViewModelCert viewModel) : base(viewModel)
        {
        }
    }
}

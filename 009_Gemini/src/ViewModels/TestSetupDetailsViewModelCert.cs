/*
 * A view model subclass that inherits all behavior and only forwards its two repositories upward.
 */
using Gemini.Models;
using Gemini.Repository;

namespace Gemini.ViewModels
{
	public class TestSetupDetailsViewModelCert : TestSetupDetailsViewModelOlts
	{
        public TestSetupDetailsViewModelCert(ITestSetupRepository testSetupRepository, ILimitRepository limitRepository)
            : base(testSetupRepository, limitRepository) { }
    }
}

/*
 * Adds three EFI setup fields to the shared test setup details view model and fills them from the
 * loaded TestSetup as display strings. The base class's AsignValues runs first. This override then
 * copies each field's Text, using an empty string when the source entry is missing.
 */
using System;
using Gemini.Models;
using Gemini.Repository;

namespace Gemini.ViewModels
{
    // Class: TestSetupDetailsViewModelEFI
    // 
    // This could be all contained in TestSetupDetailsViewModelBase, but chose to separate it to keep specific 
    // application methods separated.
    // 
    public class TestSetupDetailsViewModelEFI : TestSetupDetailsViewModelBase
    {
        /// <summary>
        /// Each of these holds the Text of the matching TestSetup entry, or an empty string.
        /// </summary>
        private string _endsToBeInspected;
        private string _passFailStandard;
        private string _pairMode;

        public TestSetupDetailsViewModelEFI(ITestSetupRepository testSetupRepository)
            : base(testSetupRepository)
        {
        }

        // #########################################################################################################
        // #
        // #   Properties
        // #
        // #########################################################################################################

        public string EndsToBeInspected
        {
            get { return _endsToBeInspected; }
            set
            {
                // Compared under the current culture; an equal value raises no notification.
                if (string.Equals(_endsToBeInspected, value, StringComparison.CurrentCulture))
                    return;

                _endsToBeInspected = value;
                RaisePropertyChanged(() => EndsToBeInspected);
            }
        }

        public string PassFailStandard
        {
            get { return _passFailStandard; }
            set
            {
                if (string.Equals(_passFailStandard, value, StringComparison.CurrentCulture))
                    return;

                _passFailStandard = value;
                RaisePropertyChanged(() => PassFailStandard);
            }
        }

        public string PairMode
        {
            get { return _pairMode; }
            set
            {
                if (string.Equals(_pairMode, value, StringComparison.CurrentCulture))
                    return;

                _pairMode = value;
                RaisePropertyChanged(() => PairMode);
            }
        }

        // #########################################################################################################
        // #
        // #   Methods
        // #
        // #########################################################################################################

        protected override void AsignValues()
        {
            // The base assignment runs first, so TestSetup is read only after the base class has
            // done its part.
            base.AsignValues();

            // With no TestSetup, the three fields keep their previous values rather than being
            // cleared.
            if (TestSetup != null)
            {
                // A missing EfiEnds, EfiRule or PairMode each maps to an empty string instead of
                // throwing.
                EndsToBeInspected = TestSetup.EfiEnds != null ? TestSetup.EfiEnds.Text : string.Empty;
                PassFailStandard = TestSetup.EfiRule != null ? TestSetup.EfiRule.Text : string.Empty;
                PairMode = TestSetup.PairMode != null ? TestSetup.PairMode.Text : string.Empty;
            }
        }
    }
}

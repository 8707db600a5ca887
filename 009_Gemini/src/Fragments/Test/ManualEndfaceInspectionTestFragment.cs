using System;
using Android.OS;
using Android.Views;
using Gemini.Models;
using Gemini.Services;
using Gemini.Views.TestResult;
using Constants = Gemini.Models.Constants;

namespace Gemini.Fragments.Test
{
    /// <summary>
    /// Endface inspection in manual mode: each image pair the probe sends is shown with its rule
    /// and verdict, and its pass or fail sound plays. Nothing is stored.
    /// </summary>
    public class ManualEndfaceInspectionTestFragment : BaseInspectTestFragment
    {
        private ManualEfiTestResultCardView _resultCard;
        private IAudioService _audioService;

        protected internal override void InjectDependenciesAndInitialiseData()
        {
            base.InjectDependenciesAndInitialiseData();
            _audioService = GetService<IAudioService>();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _resultCard = new ManualEfiTestResultCardView(Activity);
            _resultCard.Show(null);
            return _resultCard;
        }

        protected override void EfiResultReceived(string mainImageFile, string overlayImageFile, Constants.EfiStandard rule, char passOrFail)
        {
            EfiMeasurement measurement = new EfiMeasurement(mainImageFile, overlayImageFile, passOrFail, rule.Id);

            _audioService.PlaySuccessOrFail(!measurement.HasFailed());
            _resultCard.Show(measurement);
        }
    }
}

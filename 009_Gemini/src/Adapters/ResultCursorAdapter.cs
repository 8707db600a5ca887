/*
 * Fills rows of a fiber test result list from a database cursor. NewView builds a ResultView and
 * wires its reference button once. BindView, called for new and recycled rows, rebuilds a result
 * from the cursor row and updates the fiber number, pass/fail bar, length, loss and ORL details,
 * and the main and remote EFI sections. The fiber group's first loss test setup supplies the
 * limits used to judge and label the row. Tapping the reference button converts the stored
 * reference for that fiber into OltsReferenceData and shows it in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using FortySevenDeg.SwipeListView;
using Gemini.Activities;
using Gemini.DataAccess;
using Gemini.Fragments.DialogFragments;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Repository;
using Gemini.Shared;
using Gemini.Views.TestResult;
using Constants = Gemini.Models.Constants;
using Convert = System.Convert;

namespace Gemini.Adapters
{
    public class ResultCursorAdapter : CursorAdapter
    {
        private readonly BaseFragmentActivity _baseActivity;
        /// <summary>
        /// The fiber group whose results are listed. Its test setups and end names drive every
        /// bind, and it is passed on to the result table and the reference dialog.
        /// </summary>
        private readonly FiberGroup _fiberGroup;
        private readonly IReferenceRepository _referenceRepository;
        private IResultRepository _resultRepository;
        private ILimitRepository _limitRepository;

        /// <summary>
        /// The repositories are supplied by the caller rather than looked up from the activity.
        /// </summary>
        public ResultCursorAdapter(BaseFragmentActivity baseActivity, ICursor c, FiberGroup fiberGroup,
            IResultRepository resultRepository, ILimitRepository limitRepository, IReferenceRepository referenceRepository)
            : base(baseActivity, c)
        {
            _baseActivity = baseActivity;
            _resultRepository = resultRepository;
            _limitRepository = limitRepository;
            _fiberGroup = fiberGroup;
            _referenceRepository = referenceRepository;            
        }

        public override void BindView(View view, Context context, ICursor cursor)
        {
            // These stay null when the fiber group has no loss test setup, and are then passed on
            // as null.
            Constants.TestType testType = null;
            Limit oltsLimit = null;
            Limit orlLimit = null;

            var c = new DataCursor(cursor);
            var result = _resultRepository.CreateFromCursor(c);
            var resultView = (ResultView) view;

            var fiberText = view.FindViewById<TextView>(Resource.Id.resultFiber);
            var efiSection = view.FindViewById<View>(Resource.Id.efiResultsSection);
            var lengthText = view.FindViewById<TextView>(Resource.Id.resultLengthValue);
            var progress = view.FindViewById<ProgressBar>(Resource.Id.fgResultProgressBar);
            var orlAndWavlenText = view.FindViewById<TextView>(Resource.Id.orlAndWavelength);
            var orlView = view.FindViewById<TextView>(Resource.Id.certOrlLimit);
            var certView = view.FindViewById<OltsTestResultTable>(Resource.Id.TestResultDetails);
            var referenceButton = view.FindViewById<Button>(Resource.Id.btnReference);
            // Hidden first because a recycled view may still show the ORL line from its previous
            // row; it is shown again only for setups that run the ORL test.
            orlView.Visibility = Android.Views.ViewStates.Gone;

            resultView.Result = result;
            resultView.Fiber = result.Fiber;
            // Keeping the button non-focusable lets the list row itself still receive item clicks,
            // while the button stays clickable for its own handler.
            referenceButton.Focusable = false;
            referenceButton.FocusableInTouchMode = false;
            referenceButton.Clickable = true;
            // The icon is grey when no reference is stored for this fiber in the fiber group, and
            // black when one is.
            if(_referenceRepository.FindByFiberGroupAndFiber(result.FiberGroupUid, result.Fiber) == null)
                referenceButton.Background = context.Resources.GetDrawable(Resource.Drawable.ic_compare_grey_24dp);
            else
                referenceButton.Background = context.Resources.GetDrawable(Resource.Drawable.ic_compare_black_24dp);
            
            fiberText.Text = result.Fiber.ToString();
            // A failure fills the primary progress and a completed pass fills the secondary one. A
            // result that has not failed and is not a completed pass leaves both at zero.
            progress.Progress = result.Failed ? 100 : 0;
            progress.SecondaryProgress = result.Passed && result.Complete ? 100 : 0;

            if (_fiberGroup.HasLossTestSetup())
            {
                // Only the first loss setup is used, even when the group holds several.
                TestSetup testSetup = _fiberGroup.TestSetups.FirstOrDefault(arg => arg.IsLoss());

                testType = testSetup.Type;
                oltsLimit = _limitRepository.Get(testSetup.LimitId);

                // The ORL limit is looked up only when the ORL test runs and an ORL limit id is
                // set; otherwise the ORL line shows an empty limit name.
                if (testSetup.RunORLTest && !String.IsNullOrEmpty(testSetup.OrlLimitId))
                {
                    orlLimit = _limitRepository.Get(testSetup.OrlLimitId);
                }

                var oltsLimitString = oltsLimit == null ? string.Empty : oltsLimit.Name;
                var orlLimitString = orlLimit == null ? string.Empty : orlLimit.Name;
                if (testSetup.RunORLTest)
                {
                    orlView.Visibility = ViewStates.Visible;
                    orlView.Text =
                        $"{context.Resources.GetString(Resource.String.orl)}: {orlLimitString}";
                }

                orlAndWavlenText.Text = $"{context.Resources.GetString(Resource.String.wavelength)}: {oltsLimitString}";
            }
          

            // double.MinValue marks a missing length measurement. Any negative length shows as
            // "--", and a value such as 1234.6 shows as "1235m".
            var resultLength = (result.Data.LengthMeasurement != null)
                ? result.Data.LengthMeasurement.Length
                : double.MinValue;

            // Without a loss limit the length counts as passing; otherwise the limit judges it,
            // including the missing-length marker.
            var lengthPasses = (oltsLimit == null) || oltsLimit.PassesLength(resultLength);

            lengthText.Text = (resultLength < 0) ? "--" : $"{resultLength:F0}m";
            ColorForPassOrFail(lengthText, lengthPasses);

            certView.ShowForLossAndOrOrl(result.Data, oltsLimit, resultLength, _fiberGroup, testType, orlLimit);

            SetEfiDetails(view, result.Data.MainEfiMeasurement, _fiberGroup.End1Name, Resource.Id.mainRuleResult,
                Resource.Id.resultEfiMainText,
                Resource.Id.efiMainImageView, Resource.Id.efiMainOverlayImageView,
                Resource.Id.efiMainImageContainer);

            SetEfiDetails(view, result.Data.RemoteEfiMeasurement, _fiberGroup.End2Name,
                Resource.Id.remoteRuleResult, Resource.Id.resultEfiRemoteText,
                Resource.Id.efiRemoteImageView, Resource.Id.efiRemoteOverlayImageView,
                Resource.Id.efiRemoteImageContainer);

            // The whole EFI section is hidden when the result data has no EFI measurement,
            // regardless of what the two calls above filled in.
            MakeViewVisible(efiSection, result.Data.HasEfi());
        }

        /// <summary>
        /// Fills one end's EFI block, labelled with the given end name, from a measurement that may
        /// be null. A Passed code of 'N' leaves the rule text empty. Only 'F' colours the rule as
        /// failed, so a null measurement or any other code shows in the pass colour. The image
        /// container is shown, and both images are decoded, only when the measurement has a file
        /// name.
        /// </summary>
        private void SetEfiDetails(View view, EfiMeasurement efiMeasurement, string endName, int ruleId,
            int textId, int mainId, int overlayId, int imageId)
        {
            var efiRuleView = view.FindViewById<TextView>(ruleId);
            view.FindViewById<TextView>(textId).Text = endName;

            var ruleText = string.Empty;
            if (efiMeasurement != null && efiMeasurement.Passed != 'N')
            {
                ruleText = efiMeasurement.GetRule().Text;
            }

            efiRuleView.Text = ruleText;

            var passOrFail = efiMeasurement != null && efiMeasurement.Passed == 'F';
            ColorForPassOrFail(efiRuleView, !passOrFail);

            var efiImageExists = efiMeasurement != null && efiMeasurement.HasFilename();
            MakeViewVisible(view.FindViewById<View>(imageId), efiImageExists);

            if (efiImageExists)
            {
                var efiMainView = view.FindViewById<ImageView>(mainId);
                var efiOverlayView = view.FindViewById<ImageView>(overlayId);

                efiMainView.SetImageBitmap(Utils.GetMainJpeg(efiMeasurement.MainJpeg));
                efiOverlayView.SetImageBitmap(Utils.GetOverlayGif(efiMeasurement.GifOverlay));
            }
        }

        /// <summary>
        /// The click handler is attached once per created view and reads the view's current Result
        /// and Fiber at tap time. After recycling, it therefore acts on whatever row the view shows
        /// then. When no reference exists, the tap does nothing beyond the log line.
        /// </summary>
        public override View NewView(Context context, ICursor cursor, ViewGroup parent)
        {
            var shareItemView = new ResultView(_baseActivity);

            var referenceButton = shareItemView.FindViewById<Button>(Resource.Id.btnReference);
            referenceButton.Click += (sender, e) =>
            {
                Log.Debug("RogueTurbo", $"ResultCursorAdapter Reference Button clicked on fiber {shareItemView.Fiber}");
                // Disables repeated taps while the dialog opens; the button is made clickable
                // again once the dialog is shown or when no reference exists.
                referenceButton.Clickable = false;

                // find the reference on this fiber
                var reference = _referenceRepository.FindByFiberGroupAndFiber(shareItemView.Result.FiberGroupUid, shareItemView.Fiber);

                if (reference != null)
                {
                    ReferenceCardDialogFragment dialog = new ReferenceCardDialogFragment();
                    var resultReferenceData = ConvertReference(reference);
                    dialog.SetData(_fiberGroup, resultReferenceData, shareItemView.Fiber);
                    dialog.Show(_baseActivity.FragmentManager, "card_ref_dialog");
                    // Runs the pending show transaction at once, so the dialog is added before the
                    // button is made clickable again.
                    _baseActivity.FragmentManager.ExecutePendingTransactions();
                }
                referenceButton.Clickable = true;
            };
            return shareItemView;
        }

        private static void MakeViewVisible(View view, bool show)
        {
            view.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        private void ColorForPassOrFail(TextView textView, bool passed)
        {
            var colorId = passed ? Resource.Color.pass : Resource.Color.fail;
            textView.SetTextColor(_baseActivity.Resources.GetColor(colorId));
        }

        /// <summary>
        /// Builds reference data from a stored Reference in three parts. The referencing method and
        /// a single length entry come from the first loss reference, each loss reference adds two
        /// loss entries, and each ORL reference adds two ORL entries. A reference with no loss
        /// references keeps method NONE and leaves the loss and length dictionaries as the
        /// constructor set them.
        /// </summary>
        private OltsReferenceData ConvertReference(Reference reference)
        {
            OltsReferenceData result = new OltsReferenceData(Constants.ReferencingMethod.NONE);

            // we need to go through and figure out what we have for reference data here and convert the reference object
            // into something that can be submitted with the fiber results.
            PowerTestData testData;
            ORLTestData orlTestData;

            var referencingMethods = new List<Constants.ReferencingMethod>();

            if (reference.Data.LossReferences != null && reference.Data.LossReferences.Count > 0)
            {
                // port info that we want
                var method = Constants.TestMethod.Values.Find(i => i.Id == reference.Data.LossReferences[0].ReferenceMethod);
                // this check is to catch references saved before the support for reference methods was introduced
                if (method == null)
                {
                    method = Constants.TestMethod.NONE;
                }
                result.ReferencingMethod = method.GetMatchingReferencingMethod();
                referencingMethods.Add(result.ReferencingMethod);

                result.Loss = new Dictionary<string, PowerTestData>();
                result.Length = new Dictionary<string, LengthTestData>();

                // first lets setup the length measurement
                LengthTestData ltd = new LengthTestData();
                // The length comes only from the first loss reference, with a zero length
                // reference and the default index of refraction.
                ltd.Wavelength = Convert.ToInt32(reference.Data.LossReferences[0].Wavelength);
                ltd.OpmType = OPMType.Coupled;
                ltd.MeasuredLength = reference.Data.LossReferences[0].Length;
                ltd.LengthReference = 0;
                ltd.Ior = ltd.DefaultIOR;
                // Timestamps are stored in DateTime binary form and decoded with FromBinary, which
                // also restores the stored DateTimeKind.
                ltd.TimeStamp = DateTime.FromBinary(reference.Data.LossReferences[0].Timestamp);
                ltd.TimeZone = reference.Data.LossReferences[0].Timezone;

                // hardcoded this, the gemini app only supports one port now
                result.Length["0"] = ltd;

                // loop through the port tests here
                int count = 0;
                foreach (var port in reference.Data.LossReferences)
                {
                    testData = new PowerTestData();
                    testData.PowerMeasurement = port.MainToRemoteLoss;
                    testData.Wavelength = port.Wavelength;
                    testData.TestDirection = TestDirections.MainToRemote;
                    testData.TimeZone = port.Timezone;
                    testData.TimeStamp = DateTime.FromBinary(port.Timestamp);
                    testData.OpmType = OPMType.Coupled;

                    result.Loss[count.ToString()] = testData;
                    count++;

                    testData = new PowerTestData();
                    testData.PowerMeasurement = port.RemoteToMainLoss;
                    testData.Wavelength = port.Wavelength;
                    testData.TestDirection = TestDirections.RemoteToMain;
                    testData.TimeZone = port.Timezone;
                    testData.TimeStamp = DateTime.FromBinary(port.Timestamp);
                    testData.OpmType = OPMType.Coupled;

                    result.Loss[count.ToString()] = testData;
                    count++;
                }
            }

            // ORL data is added independently of loss data and does not change the referencing
            // method.
            if (reference.Data.ORLLossReferences != null && reference.Data.ORLLossReferences.Count > 0)
            {
                // Ok we have ORL as part of this reference
                referencingMethods.Add(Constants.ReferencingMethod.SINGLE_ENGINE_ORL_UPC);

                int count = 0;

                // Each ORL entry holds both the minimum and the maximum reference. The same
                // instance is stored under the same key in both dictionaries, keyed as in the loss
                // loop.
                result.MinOrlLoss = new Dictionary<string, ORLTestData>();
                result.MaxOrlLoss = new Dictionary<string, ORLTestData>();

                foreach (var port in reference.Data.ORLLossReferences)
                {
                    orlTestData = new ORLTestData();
                    orlTestData.Wavelength = port.Wavelength;
                    orlTestData.OpmType = OPMType.Coupled;
                    orlTestData.TestDirection = TestDirections.MainToRemote;
                    orlTestData.TimeStamp = DateTime.FromBinary(port.Timestamp);

                    orlTestData.MaxOrlReference = port.MaxMainToRemoteORLLoss;
                    orlTestData.MinOrlReference = port.MinMainToRemoteORLLoss;

                    orlTestData.TimeZone = port.Timezone;

                    result.MinOrlLoss[count.ToString()] = orlTestData;
                    result.MaxOrlLoss[count.ToString()] = orlTestData;
                    count++;

                    orlTestData = new ORLTestData();
                    orlTestData.Wavelength = port.Wavelength;
                    orlTestData.OpmType = OPMType.Coupled;
                    orlTestData.TestDirection = TestDirections.RemoteToMain;
                    orlTestData.TimeStamp = DateTime.FromBinary(port.Timestamp);

                    orlTestData.MaxOrlReference = port.MaxRemoteToMainORLLoss;
                    orlTestData.MinOrlReference = port.MinRemoteToMainORLLoss;

                    orlTestData.TimeZone = port.Timezone;

                    result.MinOrlLoss[count.ToString()] = orlTestData;
                    result.MaxOrlLoss[count.ToString()] = orlTestData;
                    count++;
                }
            }
            return result;
        }
    }
}

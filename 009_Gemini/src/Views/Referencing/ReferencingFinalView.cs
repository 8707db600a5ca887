/*
 * Shows the final referencing step: an instruction string and a video, both chosen by one name the
 * activity builds from the engine, the video number and IsDCQ. The done button awaits the
 * activity's Restart, passing this view.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using LANLADOR.Foundation.Common;
using Gemini.Activities;
using System;

namespace Gemini.Views.Referencing
{
    public class ReferencingFinalView : RelativeLayout
    {
        /// <summary>
        /// Passed to the activity when the name is built, so it must be set before Show to affect
        /// which string and video are used.
        /// </summary>
        public bool IsDCQ { get; set; }
        #region Member variables
        private FrameLayout _videoPlaceholder;
        private TextView _instructionText;
        private Button _doneButton;

        private ReferencingActivity ReferencingActivity => Context as ReferencingActivity;
        #endregion

        public ReferencingFinalView(Context context) : base(context)
        {
            Initialize();
        }

        public ReferencingFinalView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ReferencingFinalView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            LayoutInflater.From(Context).Inflate(Resource.Layout.referencing_standard_layout, this, true);
            _videoPlaceholder = FindViewById<FrameLayout>(Resource.Id.referencingvideoplaceholder);
            _instructionText = FindViewById<TextView>(Resource.Id.instruction_text);
            _doneButton = FindViewById<Button>(Resource.Id.referencingdonebtn);


            // The lambda is async, so the click returns while Restart is still running.
            _doneButton.Click += async (a, b) =>
            {
                await ReferencingActivity.Restart(this);
            };
        }

        public void Show(int engine, int videoNumber)
        {
            ShowFinalContent(engine, videoNumber);
        }

        private void ShowFinalContent(int engine, int videoNumber)
        {
            var packageName = ReferencingActivity.PackageName;

            // The same name serves as both the string resource name and the video name.
            var videoName = ReferencingActivity.CreateVideoOrNarrativeFileNameForReferencingType(videoNumber, engine, -1, IsDCQ);
            string narrative = videoName;

            try
            {
                // GetIdentifier returns 0 when no string of that name exists, and GetString(0)
                // then throws Resources.NotFoundException. The catch logs it, and the video is not
                // loaded because that call follows in the same try.
                var stringId = Resources.GetIdentifier(narrative, "string", packageName);
                var instruction = Resources.GetString(stringId);
                _instructionText.Text = instruction;

                ReferencingActivity.LoadVideoAndPlay(_videoPlaceholder, videoName);
            }
            catch (Exception ex)
            {
                Logger.GetLogger().Log($"Error loading final video={ex}");
            }
        }
    }
}

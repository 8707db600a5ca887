using System;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Dialogs
{
    /// <summary>
    /// A pop up dialog which has a large spinner, designed to hold popup code IN ADDITION TO
    /// a properly functional progress spinner, for popups which include - but are not limited 
    /// to - a cancel button.  If there will be a work being performed AT the same time some 
    /// messaging is needed to pause on until they clear, or if a progress spinner find of feedback
    /// is what you're after, use this Popup.
    /// </summary>
    /// <remarks>LANLADOR.AppShell.Views.XamarinForms.Dialogs.ProgressSpinnerDialog</remarks>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    // ReSharper disable once RedundantNameQualifier
    public partial class ProgressSpinnerDialog : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Fields
        
        /// <summary>
        /// Holds the view model behind Vm; the XAML bindings for title, cancel command and button
        /// visibility read from the page's binding context, not this field.
        /// </summary>
        private ProgressDialogSpinnerViewModel _vm;
        private Action OnCancel;

        #endregion Fields

        #region Properties

        /// <summary>Gets or sets the view model.</summary>
        public ProgressDialogSpinnerViewModel Vm
        {
            get { return _vm; }
            set
            {
                // Skipping an unchanged assignment avoids raising a redundant property change.
                if (Equals(_vm, value)) {
                    return;
                }
                _vm = value;
                OnPropertyChanged(nameof(Vm));
            }
        }
        #endregion Properties

        #region Constructor

        /// <summary>Initializes a new instance of the <see cref="ProgressSpinnerDialog" /> class.</summary>
        /// <param name="vm">The vm.</param>
        /// <param name="showPercentComplete">if set to <c>true</c> [show percent complete].</param>
        /// <param name="messageAbove">The message above.</param>
        /// <param name="messageBelow">The message below.</param>
        /// <param name="messageLeft">The message left.</param>
        /// <param name="messageRight">The message right.</param>
        /// <param name="progressMax">The progress maximum amount.</param>
        public ProgressSpinnerDialog(
            ProgressDialogSpinnerViewModel vm,
            bool showPercentComplete,
            string messageLeft = "",
            string messageRight = "",
            string messageAbove = "",
            string messageBelow = "",
            int progressMax = 100)
        {
            InitializeComponent();
            // A null message becomes an empty string, so the component always receives text rather
            // than null.
            TheSpinnerComponent.MessageLeft = messageLeft ?? string.Empty;
            TheSpinnerComponent.MessageRight = messageRight ?? string.Empty;
            TheSpinnerComponent.MessageAbove = messageAbove ?? string.Empty;
            TheSpinnerComponent.MessageBelow = messageBelow ?? string.Empty;
            TheSpinnerComponent.ShowPercentComplete = showPercentComplete;
            // ProgressMax sets the scale for percent complete; with the default 100, an advance of
            // 25 reads as a quarter.
            TheSpinnerComponent.ProgressMax = progressMax;
            Vm = vm;
        }

        /// <summary>Initializes a new instance of the <see cref="ProgressSpinnerDialog" /> class.</summary>
        /// <param name="vm">The vm.</param>
        /// <param name="onCancel">The cancel (no arg) action.</param>
        public ProgressSpinnerDialog(string content, ProgressDialogSpinnerViewModel vm, Action onCancel = null)
        {
            InitializeComponent();
            // Only the left message is set from content; MessageBelow is not touched here and
            // keeps whatever the component already holds.
            TheSpinnerComponent.MessageLeft = content;
            TheSpinnerComponent.MessageRight =
                TheSpinnerComponent.MessageAbove = string.Empty;
            TheSpinnerComponent.ShowPercentComplete = false;
            // The cancel action is stored here but the back button goes through Vm.OnCancel, not
            // this field.
            OnCancel = onCancel;
            Vm = vm;
        }
        #endregion Constructor

        public void ApplyProgress(int progress)
        {
            // Progress reports may come from background work, so the spinner update is posted to
            // the UI thread instead of touching the control directly.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {TheSpinnerComponent.ProgressAdvance(progress);});
        }

        public void ResetProgressMeter()
        {
            TheSpinnerComponent.Reset();
        }

        public PageControls.ProgressSpinnerComponent ProgressMeter => TheSpinnerComponent;

        #region Overrides / Event Triggers

        protected override bool OnBackButtonPressed()
        {
            // Vm must be set before the back button is pressed, as it is read twice here without a
            // null check.
            if (Vm.BackButtonEnabled)
            {
                Vm.OnCancel();
            }
            // Returning true consumes the back press so the popup stays open; returning false only
            // when the view model allows back lets the default handling close it after cancelling.
            return !Vm.BackButtonEnabled;
        }

        #endregion overide / Event Triggers 
    }
}

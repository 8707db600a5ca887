/*
 * Hosts a progress meter inside a popup page and passes settings and progress updates to the
 * TheMeterComponent control declared in its XAML. Each constructor calls InitializeComponent
 * first, so the control exists before its messages, percent display or maximum are set, and only
 * then attaches the view model. Progress updates reach the control on the main thread, and the
 * view model decides what a back-button press does.
 */
using System;
using LANLADOR.AppShell.Kernel;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;
using LANLADOR.AppShell.Views.XamarinForms.PageControls;
using LANLADOR.AppShell.Views.XamarinForms.Styles;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgressMeterDialog : PopupPage
    {
        private ProgressDialogMeterViewModel _vm;

        public ProgressDialogMeterViewModel Vm
        {
            get { return _vm; }
            set
            {
                // Skips both the assignment and the PropertyChanged notification when the same
                // view model is set again.
                if (Equals(_vm, value)) return;
                _vm = value;
                OnPropertyChanged(nameof(Vm));
            }
        }

        private readonly Action OnCancel;

        public ProgressMeterDialog(ProgressDialogMeterViewModel vm,
            bool showPercentComplete, string messageLeft = "", string messageRight = "",
            string messageAbove = "", string messageBelow = "", int progressMax = 100)
        {
            InitializeComponent();

            // A null message becomes an empty string, so passing null gives a blank label.
            TheMeterComponent.MessageLeft = messageLeft ?? string.Empty;
            TheMeterComponent.MessageRight = messageRight ?? string.Empty;
            TheMeterComponent.MessageAbove = messageAbove ?? string.Empty;
            TheMeterComponent.MessageBelow = messageBelow ?? string.Empty;
            TheMeterComponent.ShowPercentComplete = showPercentComplete;
            TheMeterComponent.ProgressMax = progressMax;
            Vm = vm;
        }

        public ProgressMeterDialog(string content, ProgressDialogMeterViewModel vm, Action onCancel = null)
        {
            InitializeComponent();
            TheMeterComponent.MessageLeft = content;
            TheMeterComponent.MessageAbove = TheMeterComponent.MessageAbove = TheMeterComponent.MessageRight = string.Empty;
            TheMeterComponent.ShowPercentComplete = false;
            OnCancel = onCancel;
            Vm = vm;
        }

        protected override bool OnBackButtonPressed()
        {
            // When the view model allows back, its cancel handler runs and false is returned so
            // the default back handling goes ahead; otherwise true is returned and the press is
            // swallowed.
            if (Vm.BackButtonEnabled)
                Vm.OnCancel();

            return ! Vm.BackButtonEnabled;
        }

        public void ApplyProgress(int progress)
        {
            // Queued onto the main thread so a background worker can report progress without
            // touching the control from its own thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                TheMeterComponent.ProgressAdvance(progress);
            });
        }

        public void ResetProgressMeter()
        {
            // Unlike ApplyProgress, this runs on the calling thread.
            TheMeterComponent.Reset();
        }

        public ProgressThermometerComponent ProgressMeter => TheMeterComponent;
    }
}

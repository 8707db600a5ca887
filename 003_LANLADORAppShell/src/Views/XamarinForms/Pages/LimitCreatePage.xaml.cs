/*
 * Sets up a modal page whose loss-threshold picker offers three choices, with its view model
 * resolved once from the global service locator in the constructor and returned by the ViewModel
 * override.
 */
using System;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using CommonServiceLocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LANLADOR.AppShell.Views.XamarinForms.MarkupExtensions;


namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LimitCreatePage : BasePage<ILimitCreateViewModel>, IModalPage
    {
        #region Private Fields

        /// <summary>
        /// Assigned only in the constructor, so every read of ViewModel sees the same instance.
        /// </summary>
        private readonly ILimitCreateViewModel _viewModel;

        #endregion

        #region Ctor

        public LimitCreatePage()
        {
            try
            {
                InitializeComponent();

                _viewModel = ServiceLocator.Current.GetInstance<ILimitCreateViewModel>();

                // LossThresholdPicker exists only after InitializeComponent has run, and the add
                // order fixes the indices: 0 is none, 1 is total loss and 2 is fiber loss.
                LossThresholdPicker.Items.Add(Translations.Text_None);
                LossThresholdPicker.Items.Add(Translations.LimitCreatePage_Picker_TotalLoss);
                LossThresholdPicker.Items.Add(Translations.LimitCreatePage_Picker_FiberLoss);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region BasePage

        /// <summary>
        /// Returns the stored instance instead of asking the service locator again.
        /// </summary>
        public override ILimitCreateViewModel ViewModel { get { return _viewModel; } }

        #endregion
    }
}

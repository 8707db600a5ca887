/*
 * Modal page that gets its view model from the service locator when it is built and wires a tap on
 * the already-paired label to that view model's command.
 */
using LANLADOR.AppShell.ViewModels.Interfaces;
using LANLADOR.AppShell.Views.XamarinForms.Pages;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CommonServiceLocator;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    public partial class RogueConnectPage : BasePage<IRogueConnectViewModel>, IModalPage
	{
		readonly IRogueConnectViewModel _viewModel;

        public RogueConnectPage()
		{
            InitializeComponent ();
			// Resolved once here; the ViewModel override returns this same instance.
			_viewModel = ServiceLocator.Current.GetInstance<IRogueConnectViewModel>();
			TapGestureRecognizer alreadyPairedTap = new TapGestureRecognizer();
		    alreadyPairedTap.Tapped += (sender, e) =>
		        {
					// The label itself is passed as the command parameter.
					ViewModel.AlreadyPairedCommand.Execute(alreadyPairedLabel);
		        };
			alreadyPairedLabel.GestureRecognizers.Add(alreadyPairedTap);
        }

		public override IRogueConnectViewModel ViewModel {
			get
			{
				return _viewModel;
			}
		}
    }
}

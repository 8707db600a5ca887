/*
 * Builds the master-detail page, with the home page as the detail inside a navigation page that
 * has a strong-blue bar and white bar text.
 */
using LANLADOR.AppShell.Views.XamarinForms.Styles;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms.Pages
{
    public partial class AppShell2MasterDetail : MasterDetailPage
    {
		#region Constructeurs

		public AppShell2MasterDetail ()
		{
			InitializeComponent ();

			// Constructing the home page here also runs its service-locator lookups.
			Detail = new NavigationPage ( new AppShell2HomePage () )
			{
				BarBackgroundColor = ColorResources.StrongBlueColor,
				BarTextColor =  Color.White
			};
		}

        #endregion
    }
}

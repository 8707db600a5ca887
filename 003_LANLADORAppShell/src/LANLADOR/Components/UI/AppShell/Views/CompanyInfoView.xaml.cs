/*
 * Code-behind for a page whose tap gesture opens a URL taken from the translation resources.
 */
using System;
using LANLADOR.AppShell.Kernel.AppCore.Resources;
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    public partial class CompanyInfoView
    {
        public CompanyInfoView()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            var uri = Translations.SettingsPage_URLtestInspection;
            // Throws UriFormatException if the resource text is not an absolute URI.
            Device.OpenUri(new Uri(uri));
        }
    }
}

/*
 * Modal help page that fills a label with the configured help address and opens that address when
 * the label is tapped.
 */
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.Views.XamarinForms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANLADOR.AppShell.Views.XamarinForms
{
    public partial class HelpPage : ContentPage, IModalPage
    {
        public HelpPage()
        {
            InitializeComponent();
            HelpURL.Text = ApplicationConstants.HelpURL;
        }

        void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            // The label text is read back here, so it must be an absolute URI or the Uri
            // constructor throws.
            var url = HelpURL.Text;
            Device.OpenUri(new System.Uri(url));
        }
    }
}

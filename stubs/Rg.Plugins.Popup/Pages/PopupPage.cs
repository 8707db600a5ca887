// Stands in for Rg.Plugins.Popup.Pages.PopupPage: a content page shown above the app's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get { return (bool)GetValue(CloseWhenBackgroundIsClickedProperty); }
            set { SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        }

        public event System.EventHandler BackgroundClicked;

        /// <summary>
        /// A tap outside the popup's content: it closes the popup when CloseWhenBackgroundIsClicked is set.
        /// </summary>
        public async System.Threading.Tasks.Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, System.EventArgs.Empty);
            if (CloseWhenBackgroundIsClicked && OnBackgroundClicked())
                await Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}

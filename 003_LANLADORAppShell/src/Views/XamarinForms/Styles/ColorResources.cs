/*
 * Holds the app's fixed colour palette as shared static Color values. The trailing comments give
 * each colour in hex form.
 */
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Styles
{
    public static class ColorResources
    {
        public static readonly Color StrongBlueColor = Color.FromRgb(0, 66, 130);// "#004282";
        public static readonly Color LightBlueColor = Color.FromRgb(7, 159, 195);// "#079FC3";
        public static readonly Color DarkGreyColor = Color.FromRgb(207, 207, 209);// "#CFCFD1";
        public static readonly Color TextWhiteColor = Color.White;

    }
}

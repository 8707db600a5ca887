/*
 * Builds Xamarin.Forms Style objects for option screens, numeric entry fields and buttons, and
 * each style targets one control type through property setters. Because every property uses an
 * expression body, each read returns a new Style, so changes made to a returned instance are not
 * seen by later reads.
 */
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Styles
{
    public static class Styles
    {
        // Option Views
        public static Style OptionHeaderStyle => new Style(typeof(Label))
        {
            Setters = { 
                new Setter { Property = Label.FontSizeProperty, Value = 18 },
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
            },
        };

        /// <summary>
        /// Unlike OptionHeaderStyle, this style is not bold and uses a smaller font size (16
        /// against 18).
        /// </summary>
        public static Style OptionHeaderItemStyle => new Style(typeof(Label))
        {
            Setters = { 
                new Setter { Property = Label.FontSizeProperty, Value = 16 },
                new Setter { Property = Label.TextColorProperty, Value = Color.Black },
            }
        };

        /// <summary>
        /// Fixes the icon to an 18 by 18 box. AspectFit scales the image to fit inside that box
        /// without distortion, which leaves empty space when the aspect ratios differ.
        /// </summary>
        public static Style OptionIconStyle => new Style(typeof(Image))
        {
            Setters = { 
                new Setter { Property = VisualElement.WidthRequestProperty, Value = 18 },
                new Setter { Property = VisualElement.HeightRequestProperty, Value = 18 },
                new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit },
            }
        };

        /// <summary>
        /// This background equals ColorResources.StrongBlueColor, written here as a hex string
        /// instead of a reference to that field.
        /// </summary>
        public static Style OptionButtonStyle => new Style(typeof(Button))
        {
            Setters =
            {
                new Setter { Property = Button.TextColorProperty, Value = Color.White },
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("004282") },
                new Setter { Property = Button.FontSizeProperty, Value = 18 }
            }
        };

        /// <summary>
        /// Right-aligns numeric input in a fixed 125-wide box placed at the end of its row, centres
        /// it vertically with expansion, and requests the numeric keyboard.
        /// </summary>
        public static Style NumericEntry => new Style(typeof(Entry))
        {
            Setters = {
                new Setter { Property = Entry.HorizontalTextAlignmentProperty, Value = TextAlignment.End},
                new Setter { Property = Entry.HorizontalOptionsProperty, Value = LayoutOptions.End },
                new Setter { Property = Entry.WidthRequestProperty, Value = 125 },
                new Setter { Property = Entry.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                new Setter { Property = Entry.KeyboardProperty, Value = Keyboard.Numeric }
            }
        };

        // Generic Buttons
        public static Style StandardButton => new Style(typeof(Button))
        {
            Setters = {   
                new Setter { Property = Button.BackgroundColorProperty, Value = "#004282" },
                new Setter { Property = Button.TextColorProperty, Value = Color.White },
                new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand }
            }
        };

        // Generic Buttons
        public static Style TurboButton => new Style(typeof(Button))
        {
            Setters = {
                new Setter { Property = Button.BackgroundColorProperty, Value = "#ff15b3e9" },
                new Setter { Property = Button.TextColorProperty, Value = Color.White },
                new Setter { Property = Button.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                new Setter { Property = Button.CornerRadiusProperty, Value = 10 }
            }
        };
    }
}

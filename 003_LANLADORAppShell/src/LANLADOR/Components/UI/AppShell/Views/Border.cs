/*
 * Declares the bindable properties a platform renderer reads to draw a bordered, optionally
 * rounded box with a two-colour gradient behind its content. The class itself draws nothing and
 * runs no logic when these properties change. Each CLR property only forwards to GetValue or
 * SetValue, so bindings, styles and direct assignments all land in the same BindableProperty
 * store.
 */
using Xamarin.Forms;

namespace LANLADOR.Components.UI.AppShell.Views
{
    /// <summary>
    /// A content view with a border, rounded corners and a gradient background; the platform
    /// renderer draws it from these properties.
    /// </summary>
    public class Border : ContentView
    {
        /// <summary>
        /// Color.Default, the Xamarin.Forms unset colour, is the default for all three colour
        /// properties, so a Border with no colour set reads back Color.Default rather than a
        /// concrete colour.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Border), Color.Default);

        /// <summary>
        /// Width and radius default to 0, so an unconfigured Border reads back no border and square
        /// corners; no range is checked, so negative values are stored as given.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(Border), 0d);

        public static readonly BindableProperty BorderRadiusProperty =
            BindableProperty.Create(nameof(BorderRadius), typeof(double), typeof(Border), 0d);

        public static readonly BindableProperty StartColorProperty =
            BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(Border), Color.Default);

        public static readonly BindableProperty EndColorProperty =
            BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(Border), Color.Default);

        /// <summary>
        /// Defaults to Corners.All, so setting only BorderRadius rounds every corner.
        /// </summary>
        public static readonly BindableProperty CornersProperty =
            BindableProperty.Create(nameof(Corners), typeof(Corners), typeof(Border), Corners.All);

        /// <summary>
        /// Defaults to 0; any double is accepted, and no wrapping to a 0 to 360 range is done here.
        /// </summary>
        public static readonly BindableProperty AngleProperty =
            BindableProperty.Create(nameof(Angle), typeof(double), typeof(Border), 0d);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }

        public double BorderRadius
        {
            get { return (double)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }

        /// <summary>
        /// First colour of the background gradient.
        /// </summary>
        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        /// <summary>
        /// Last colour of the background gradient.
        /// </summary>
        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        /// <summary>
        /// The corners that BorderRadius rounds.
        /// </summary>
        public Corners Corners
        {
            get { return (Corners)GetValue(CornersProperty); }
            set { SetValue(CornersProperty, value); }
        }

        /// <summary>
        /// Direction of the gradient in degrees.
        /// </summary>
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
    }
}

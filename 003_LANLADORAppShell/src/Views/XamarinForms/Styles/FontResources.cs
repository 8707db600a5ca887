/*
 * Chooses system font sizes by device idiom and runtime platform, and offers each size both as a
 * Font and as a plain double. Every property is recomputed on each read. Each Font and size pair
 * uses the same numbers, so changing one value means changing its twin as well.
 */
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Styles
{
    public static class FontResources
    {
        //The Arial fonts do not work.  The specific font names need to be referenced.  However, since the app is cross-platform,
        //it's best to use the system fonts settings.

        public static Font Standard => Device.Idiom == TargetIdiom.Phone ? (
                Device.RuntimePlatform == "iOS" ? Font.SystemFontOfSize(10) :
                Device.RuntimePlatform == "Android" ? Font.SystemFontOfSize(13) :
                Device.RuntimePlatform == "UWP" ? Font.SystemFontOfSize(18) :
                Font.SystemFontOfSize(13)) : (
                Device.RuntimePlatform == "iOS" ? Font.SystemFontOfSize(16) :
                Device.RuntimePlatform == "Android" ? Font.SystemFontOfSize(18) :
                Device.RuntimePlatform == "UWP" ? Font.SystemFontOfSize(18) :
                Font.SystemFontOfSize(18));

        /// <summary>
        /// The checks test for a phone first and then for the platform; any other idiom takes the
        /// second group. For example, an Android phone gets 13 and an iOS tablet gets 16. A
        /// platform other than iOS, Android or UWP falls to the last value: 13 on phones and 18
        /// otherwise. Keep these numbers in step with Standard.
        /// </summary>
        public static double StandardSize => Device.Idiom == TargetIdiom.Phone ? (
            Device.RuntimePlatform == "iOS" ? 10 :
            Device.RuntimePlatform == "Android" ? 13 :
            Device.RuntimePlatform == "UWP" ? 18 :
            13) : (
            Device.RuntimePlatform == "iOS" ? 16 :
            Device.RuntimePlatform == "Android" ? 18 :
            Device.RuntimePlatform == "UWP" ? 18 :
            18);

        public static Font Header => Device.Idiom == TargetIdiom.Phone ? (
            Device.RuntimePlatform == "iOS" ? Font.SystemFontOfSize(12) :
            Device.RuntimePlatform == "Android" ? Font.SystemFontOfSize(16) :
            Device.RuntimePlatform == "UWP" ? Font.SystemFontOfSize(18) :
            Font.SystemFontOfSize(16)) : (
            Device.RuntimePlatform == "iOS" ? Font.SystemFontOfSize(16) :
            Device.RuntimePlatform == "Android" ? Font.SystemFontOfSize(18) :
            Device.RuntimePlatform == "UWP" ? Font.SystemFontOfSize(18) :
            Font.SystemFontOfSize(18));

        /// <summary>
        /// On phones the header sizes sit a step above Standard (an iOS phone gets 12 against 10),
        /// but on other idioms they equal Standard.
        /// </summary>
        public static double HeaderSize => Device.Idiom == TargetIdiom.Phone ? (
            Device.RuntimePlatform == "iOS" ? 12 :
            Device.RuntimePlatform == "Android" ? 16 :
            Device.RuntimePlatform == "UWP" ? 18 :
            16) : (
            Device.RuntimePlatform == "iOS" ? 16 :
            Device.RuntimePlatform == "Android" ? 18 :
            Device.RuntimePlatform == "UWP" ? 18 :
            18);

        /// <summary>
        /// Smaller than HeaderSize in every branch, and it has no Font counterpart. An unmatched
        /// platform gets 12 on phones and 13 elsewhere.
        /// </summary>
        public static double SmallHeaderSize => Device.Idiom == TargetIdiom.Phone ? (
           Device.RuntimePlatform == "iOS" ? 9 :
           Device.RuntimePlatform == "Android" ? 12 :
           Device.RuntimePlatform == "UWP" ? 13 :
           12) : (
           Device.RuntimePlatform == "iOS" ? 12 :
           Device.RuntimePlatform == "Android" ? 13 :
           Device.RuntimePlatform == "UWP" ? 13 :
           13);
    }
}

/*
 * Static UI helpers that show alert dialogs, map fiber types, fiber modes and hardware families to
 * drawable resource ids, and load image files as bitmaps. The overlay loader decodes a file and
 * returns a copy whose pure black pixels are transparent.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Gemini.Models;
using Gemini.Models.Constants;
using Console = System.Console;

namespace Gemini
{
    public class Utils
    {
        public const string JPG_EXT = ".JPG";
        public const string GIF_EXT = ".GIF";

        /// <summary>
        /// Plain concatenation with no dot inserted, so the extension must carry it: "scan1" with
        /// JPG_EXT gives "scan1.JPG".
        /// </summary>
        public static string AddExtension(string filename, string extension)
        {
            return filename + extension;
        }

        /// <summary>
        /// text, title and okText are string resource ids, not literal strings; a null okHandler
        /// still shows the button, which then just closes the dialog.
        /// </summary>
        public static void ShowAlertDialog(Context context, int text, int title, int okText = Android.Resource.String.Ok, EventHandler<DialogClickEventArgs> okHandler = null)
        {
            var builder = new AlertDialog.Builder(context);
            builder.SetTitle(title);
            builder.SetMessage(text);
            builder.SetPositiveButton(okText, okHandler);
            var alert = builder.Create();
            alert.Show();
        }

        /// <summary>
        /// Shows a warning with a message and two radio choices; null handlers leave their buttons
        /// simply closing the dialog.
        /// </summary>
        public static void ShowWarningDialog(Activity context, string text, string option1, string option2,
            EventHandler<DialogClickEventArgs> okHandler = null,
            EventHandler<DialogClickEventArgs> cancelHandler = null)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(context).SetTitle(Resource.String.alert_warning_tite);

            View view = context.LayoutInflater.Inflate(Resource.Layout.dialog_message_radiogroup, null);
            TextView textView = (TextView)view.FindViewById(Resource.Id.message);
            RadioGroup radioGroup = (RadioGroup)view.FindViewById(Resource.Id.options_radiogroup);
            RadioButton option1RadioButton = (RadioButton)view.FindViewById(Resource.Id.option1_radiobutton);
            RadioButton option2RadioButton = (RadioButton)view.FindViewById(Resource.Id.option2_radiobutton);
            textView.Text = text;
            option1RadioButton.Text = option1;
            option2RadioButton.Text = option2;
            // With option2 preselected, confirming without touching the radios leaves the second
            // choice selected.
            option2RadioButton.Checked = true;

            builder.SetView(view);
            builder.SetPositiveButton(Resource.String.label_ok, okHandler);
            builder.SetNegativeButton(Resource.String.cancel_label, cancelHandler);
            AlertDialog alertDialog = builder.Create();
            alertDialog.Show();
        }

        /// <summary>
        /// Null gives the no-fiber image, a type that is not single mode gives the multimode image,
        /// and anything else gives the single-mode image.
        /// </summary>
        public static int SetFiberDrawable(FiberType fiberType)
        {
            if (fiberType == null)
                return (Resource.Drawable.NoFiber); // if nothing is set
            if (!fiberType.IsSingleMode())
                return (Resource.Drawable.MultiFiber); // draw MM
            return (Resource.Drawable.SingleFiber); // draw SM
        }

        /// <summary>
        /// Colour follows the fiber: gray for null, yellow for multimode, blue for single mode; the
        /// flag picks the right-facing variant, so a multimode type with true yields
        /// jumperrightyellow.
        /// </summary>
        public static int SetJumperDrawable(FiberType fiberType, bool useDrawableOnRightPort = false)
        {
            if (fiberType == null)
            {
                if (!useDrawableOnRightPort)
                {
                    return (Resource.Drawable.jumperleftgray);
                }
                return (Resource.Drawable.jumperrightgray);
            }
            if (!fiberType.IsSingleMode())
            {
                if (!useDrawableOnRightPort)
                {
                    return (Resource.Drawable.jumperleftyellow);
                }
                return Resource.Drawable.jumperrightyellow;
            }
            if (!useDrawableOnRightPort)
            {
                return (Resource.Drawable.jumperleftblue);
            }
            return Resource.Drawable.jumperrightblue;

        }

        /// <summary>
        /// Same three-way choice as SetFiberDrawable but keyed on FiberMode, where every mode other
        /// than SINGLEMODE counts as multimode.
        /// </summary>
        public static int GetFiberDrawable(FiberMode fiberMode)
        {
            if (fiberMode == null)
                return (Resource.Drawable.NoFiber); // if nothing is set
            if (fiberMode != FiberMode.SINGLEMODE)
                return (Resource.Drawable.MultiFiber); // draw MM
            return (Resource.Drawable.SingleFiber); // draw SM
        }

        /// <summary>
        /// DCQ families get right-facing jumpers, aqua for DCQ_MM and blue otherwise; DMM gives
        /// left yellow, DSM left blue, and any other family type falls back to left gray.
        /// </summary>
        public static int GetJumperDrawable(HardwareFamily hardwareFamily)
        {
            if (hardwareFamily == null)
            {
                Console.WriteLine(@"GetJumperDrawable() hardwareFamily was null. Returning default Jumper color [Gray]");
                return Resource.Drawable.jumperleftgray;
            }
            if (hardwareFamily.Type == FamilyType.DCQ)
            {
                if (hardwareFamily == HardwareFamily.DCQ_MM)
                    return Resource.Drawable.jumperrightaqua;
                return Resource.Drawable.jumperrightblue;
            }
            if (hardwareFamily.Type == FamilyType.DMM)
                return Resource.Drawable.jumperleftyellow;
            if (hardwareFamily.Type == FamilyType.DSM)
                return Resource.Drawable.jumperleftblue;

            return Resource.Drawable.jumperleftgray;
        }

        /// <summary>
        /// Decodes the path exactly as given; BitmapFactory returns null when the file is missing
        /// or cannot be decoded.
        /// </summary>
        public static Bitmap GetMainJpeg(string filename)
        {
            return Decode(filename);
        }

        //replacing all black pixels with transparent
        public static Bitmap GetOverlayGif(string filename)
        {
            // A null from decoding passes straight through as null.
            Bitmap bitmap = Decode(filename);
            return ReplaceBlackWithTransparent(bitmap);
        }

        private static Bitmap Decode(string filename)
        {
            return BitmapFactory.DecodeFile(filename);
        }

        private static Bitmap Decode(string filename, string ext)
        {
            return BitmapFactory.DecodeFile(filename + ext);
        }

        private static Bitmap ReplaceBlackWithTransparent(Bitmap src)
        {
            if (src == null)
            {
                return null;
            }
            int width = src.Width, height = src.Height;

            // The edits go into a mutable ARGB_8888 copy, leaving the source bitmap unchanged.
            Bitmap bmOut = src.Copy(Bitmap.Config.Argb8888, true);

            // Needed for transparent
            bmOut.HasAlpha = true;

            // One int per pixel, row by row with stride width: a 4x3 image fills 12 entries, with
            // pixel (x, y) at index y*4 + x.
            int[] pix = new int[width * height];
            src.GetPixels(pix, 0, width, 0, 0, width, height);

            for (int i = 0; i < width * height; i++)
            {
                // Only exact opaque black (0xFF000000) matches; near-black or semi-transparent
                // dark pixels keep their colour.
                if (pix[i] == Color.Black.ToArgb())
                {
                    pix[i] = Color.Transparent.ToArgb();
                }
            }
            bmOut.SetPixels(pix, 0, width, 0, 0, width, height);

            return bmOut;
        }
    }
}

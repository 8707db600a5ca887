/*
 * Simulates an incoming inspection result by copying a bundled JPG and GIF asset pair, chosen by
 * outcome name, into the Bluetooth folder under one random base name.
 */
namespace Gemini.Utilities {
    using System;
    using System.Linq;
    using System.IO;
    using Android.Content; 

    public class JasperEmulator {

        public static void Pass(Context context) {
            Emulate(context, "pass");
        }
        public static void Fail(Context context) {
            Emulate(context, "fail");
        }
        public static void None(Context context) {

            Emulate(context, "none");
        }

        private static void Emulate(Context context, string file) {
            // One name from Path.GetRandomFileName is the stem for both outputs, so the JPG and
            // the GIF share a name and differ only by extension.
            string bluetoothFileName = GeminiApplication.BLUETOOTH_FOLDER + "/" + Path.GetRandomFileName();
            Stream jpgStream = context.Assets.Open(file + ".JPG");
            Stream gifStream = context.Assets.Open(file + ".GIF");

            // Jumbles the order in which the file is copied
            var rand = new Random();
            var dict = new System.Collections.Generic.Dictionary<string, Stream>();
            dict.Add(bluetoothFileName + ".JPG", jpgStream);
            dict.Add(bluetoothFileName + ".GIF", gifStream);
            // Ordering by a random number per entry means either the JPG or the GIF may be written
            // first on a given call; each output file is closed before the next is opened.
            foreach (var item in dict.OrderBy(x => rand.Next()).ToDictionary(item => item.Key, item => item.Value)) {
                var filename = item.Key;
                var asset = item.Value;
                using(var outputStream = System.IO.File.OpenWrite(filename)) {
                    asset.CopyTo(outputStream);
                }
            }
        }
    }
} 

/*
 * Reads an EFI measurement's main JPEG and its GIF overlay from their file paths and returns each
 * one as a Base64 string. Both public methods share ToBase64. If reading or encoding fails, they
 * log the path and the error and return null, so callers must check for null.
 */
namespace Gemini.Sync {
    using Gemini.Client;
    using LANLADOR.Foundation.Common;
    using System;
    using System.IO;
    using Gemini.Models;

    public class EfiDataLoader : IEfiDataLoader {
        public EfiDataLoader () {
        }

        public string loadMainEfiDataAsBase64(EfiMeasurement efiMeasurement)
        {
            try {
                string image = ToBase64(efiMeasurement.MainJpeg);

                return image;
            }
            catch (Exception ex) {
                Logger.GetLogger().Log("Failed to encode main Inspect image ({0}) to base64: {1}", efiMeasurement.MainJpeg, ex.Message);
            }
            return null;
        }

        public string loadOverlayEfiDataAsBase64(EfiMeasurement efiMeasurement) {
            try {
                string image = ToBase64(efiMeasurement.GifOverlay);

                return image;
            }
            catch (Exception ex) {
                Logger.GetLogger().Log("Failed to encode remote Inspect image ({0}) to base64: {1}", efiMeasurement.GifOverlay, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads the whole file before encoding it. Base64 turns every 3 bytes into 4 characters,
        /// so a 3-byte file gives a 4-character string.
        /// </summary>
        private static string ToBase64(String path) {
            Byte[] data = File.ReadAllBytes(path);
            String image = Convert.ToBase64String(data);

            return image;
        }
    }
}

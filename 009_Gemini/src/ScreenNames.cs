/*
 * Screen names kept as string constants, each equal to its identifier.
 */
namespace Gemini {
    //screen name constants
    public static class ScreenNames {
        public static readonly string Discover = "Discover";
        public static readonly string Pairing = "Pairing";
        public static readonly string QRCode = "QRCode";
    }
}

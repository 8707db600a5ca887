// Stands in for ZXing.Net.Mobile's scanner. The camera is a device the host lacks: a scan waits for the text
// the host is given with its "scan <text>" command (Deliver), and returns it as a QR code result of ZXing.Net.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }
        public bool TryInverted { get; set; }
        public bool AutoRotate { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
    }

    public class MobileBarcodeScanner
    {
        private static readonly object s_lock = new object();
        private static TaskCompletionSource<Result> s_pending;
        private static string s_delivered;

        public static void Initialize(Application application)
        {
        }

        public string TopText { get; set; }
        public string BottomText { get; set; }
        public string CancelButtonText { get; set; }

        public void AutoFocus()
        {
        }

        /// <summary>Waits for the host's scan command (or takes the text it was already given).</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            lock (s_lock)
            {
                if (s_delivered != null)
                {
                    string text = s_delivered;
                    s_delivered = null;
                    return Task.FromResult(new Result(text, null, null, BarcodeFormat.QR_CODE));
                }
                s_pending = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
                ActivityThread.Current?.Print("scanner: " + (TopText ?? "scanning") + " (scan <text>)");
                return s_pending.Task;
            }
        }

        public void Cancel()
        {
            lock (s_lock)
            {
                s_pending?.TrySetResult(null);
                s_pending = null;
            }
        }

        /// <summary>What the camera saw: completes the waiting scan, else is kept for the next one.</summary>
        public static void Deliver(string text)
        {
            lock (s_lock)
            {
                if (s_pending != null)
                {
                    s_pending.TrySetResult(new Result(text, null, null, BarcodeFormat.QR_CODE));
                    s_pending = null;
                }
                else
                {
                    s_delivered = text;
                }
            }
        }

        internal static void Reset()
        {
            lock (s_lock)
            {
                s_pending = null;
                s_delivered = null;
            }
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

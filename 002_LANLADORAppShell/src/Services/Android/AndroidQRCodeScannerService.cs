/*
 * Scans a single QR code with the ZXing mobile scanner and returns its text, or an empty string
 * when the scan is cancelled, fails or finds nothing. One scanner is created on the first call and
 * reused afterwards with only its labels refreshed, so Cancel works only after a scan has created
 * it.
 */
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using ZXing.Mobile;

namespace LANLADOR.AppShell.Services.Android
{
    public class AndroidQRCodeScannerService : IQRScannerService
    {
        private MobileBarcodeScanner _scanner;
        private bool _isInitialized;
        public async Task<string> ScanQRCode(string topLabelText, string bottomLabelText, string cancelButtonText)
        {


            Initialize(topLabelText, bottomLabelText, cancelButtonText);
            // TryInverted also looks for light-on-dark codes, and limiting formats to QR_CODE
            // keeps other barcodes from being returned.
            var scanTask = _scanner.Scan(new MobileBarcodeScanningOptions
            {
                TryHarder = true,
                TryInverted = true,
                AutoRotate = true,
                PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.QR_CODE
                }
            });

            // The chain always ends in a completed task: each continuation that doesn't match is
            // cancelled, and the last one runs on cancellation. Awaiting it therefore waits for
            // the scan without rethrowing its fault or cancellation.
            await scanTask.ContinueWith(t => t.Result, TaskContinuationOptions.OnlyOnRanToCompletion)
                          .ContinueWith<ZXing.Result>(f => null, TaskContinuationOptions.OnlyOnFaulted)
                          .ContinueWith<ZXing.Result>(c => null, TaskContinuationOptions.OnlyOnCanceled);


            var result = scanTask.Status == TaskStatus.RanToCompletion ? scanTask.Result : null;

            if (result != null)
            {
                return result.Text;
            }

            return string.Empty;
        }    

        public void Cancel()
        {
            _scanner.Cancel();
        }

        private void Initialize(string topLabelText,string bottomLabelText, string cancelButtonText)
        {
            if(_isInitialized)
            {
                _scanner.TopText = topLabelText;
                _scanner.BottomText = bottomLabelText;
                _scanner.CancelButtonText = cancelButtonText;
                return;
            }

            _isInitialized = true;
            _scanner = new MobileBarcodeScanner();
            _scanner.AutoFocus();
            _scanner.BottomText = bottomLabelText;
            _scanner.CancelButtonText = cancelButtonText;
            _scanner.TopText = topLabelText;
        }
    }
}

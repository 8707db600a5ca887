using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Android;

namespace Gemini.Services
{
	/// <summary>
	/// Scans a QR code with the AppShell's scanner; an empty string means nothing was scanned.
	/// </summary>
	public class QRCodeScannerService : IQRCodeScannerService
	{
		private readonly AndroidQRCodeScannerService _scanner = new AndroidQRCodeScannerService();

		public Task<string> Scan ()
		{
			return _scanner.ScanQRCode(null, null, null);
		}

		public void Cancel ()
		{
			_scanner.Cancel();
		}
	}
}

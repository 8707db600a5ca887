/*
 * Starts an asynchronous QR code scan that yields a string, and allows it to be cancelled.
 */
using System.Threading.Tasks;

namespace Gemini.Services
{
	public interface IQRCodeScannerService
	{
		Task<string> Scan ();
		void Cancel ();
	}
}

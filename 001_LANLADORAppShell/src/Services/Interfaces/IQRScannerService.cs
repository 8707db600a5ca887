/*
 * Contract for a QR scan that takes three label texts and asynchronously returns a string.
 */
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface IQRScannerService
    {
        Task<string> ScanQRCode(string topLabelText, string bottomLabelText, string cancelButtonText);
    }
}

/*
 * Pairs a file path with its MIME type for an email attachment.
 */
namespace LANLADOR.AppShell.Services
{
	public class EmailAttachment
	{
		public string FilePath { get; set; }
		public string MimeType { get; set; }
	}
}

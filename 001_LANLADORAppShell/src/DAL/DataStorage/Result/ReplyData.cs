/*
 * Returns a boolean result together with a message text.
 */
namespace LANLADOR.AppShell.DAL.DataStorage.Result
{
	public class ReplyData
	{
        public bool Result { get; set; }
        public string Message { get; set; }
	}
}

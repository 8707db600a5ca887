/*
 * MVVM Light message that carries two flags, Sync and Logout; the parameterless constructor leaves
 * both of them false.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Kernel.AppCore.Messages
{
    public class AccountMessage : MessageBase
    {
        public AccountMessage()
        {

        }

        public AccountMessage(bool sync, bool logout)
        {
            Sync = sync;
            Logout = logout;
        }

        public bool Sync { get; set; }

        public bool Logout { get; set; }

    }
}

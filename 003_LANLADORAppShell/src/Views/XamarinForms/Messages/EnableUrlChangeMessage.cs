/*
 * Message carrying a single flag that tells receivers whether changing the URL should be allowed.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Views.XamarinForms.Messages
{
    public class EnableUrlChangeMessage : MessageBase
    {
        public EnableUrlChangeMessage(bool enableUrlChange)
        {
            EnableUrlChange = enableUrlChange;
        }

        public bool EnableUrlChange { get; }
    }
}

/*
 * Forwards a password reset for the given email to the client, which reports the outcome through
 * the callback.
 */
using Gemini.Client;
using GalaSoft.MvvmLight;
using System;

namespace Gemini.ViewModels
{
    public class NeedHelpDialogViewModel : ViewModelBase
    {
        public void PerformPasswordReset(IGalaxyClient galaxyClient, String email, Action<Exception> callback)
        {
            galaxyClient.ResetPassword(email, callback);
        }
    }
}

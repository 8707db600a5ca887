/*
 * Dialog service that shows a titled message and runs a callback on OK.
 */
using System;
using Android.Content;
using Android.Widget;

namespace Gemini.Services
{
    public interface IOkDialogService:IDialogService
    {
        void ShowDialog(string title, string msg, Action actionOk);
    }
}

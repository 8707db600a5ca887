/*
 * Base for the Android dialog services: it holds the Activity that dialogs are shown on, either
 * set explicitly or taken from the MVVM Light current activity on first use.
 */
using System;
using Android.Content;
using Android.App;
using CommonServiceLocator;
using Gemini.Shared;
using GalaSoft.MvvmLight.Views;
using Gemini.Services;


namespace Gemini.Services
{
    public class DialogService : IDialogService
    {
        protected internal Activity _activity;

        protected internal DialogService()
        {

        }

        public virtual void SetContext(object context)
        {
            if ((_activity = context as Activity) == null)
            {
                throw new ArgumentException("On Android, this must be an Activity");
            }
        }

        public virtual object Context
        {
            get
            {
                if (_activity == null)
                {
                    // The fallback is cached in _activity, so later reads keep this activity.
                    _activity = GalaSoft.MvvmLight.Views.ActivityBase.CurrentActivity;
                }
                if (_activity == null)
                {
                    throw new NullReferenceException("Call IDialogService.SetContext for your activity Constructor before calling display function");
                }
                return _activity;
            }
        }
    }
}

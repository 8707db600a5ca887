/*
 * Lets code on any thread run work on the Android UI thread through an Activity handed in at
 * runtime. SetThreadMarshal keeps the object only if it is an Activity, and otherwise stores null.
 * Active reports whether one is held. RunOnUiThread needs both a non-null action and a stored
 * Activity, so SetThreadMarshal must be called first.
 */
using System;
using Android.App;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Gemini.Shared;
using ILogger = Gemini.Services.ILogger;

namespace Gemini.Services
{
    public class AndroidMarshalService : IMarshalService
    {
        private Activity _activity;
        private readonly ILogger _logger;

        /// <summary>
        /// SimpleIoc uses this constructor, which resolves the logger from the service locator.
        /// </summary>
        [PreferredConstructor]
        public AndroidMarshalService()
            : this(ServiceLocator.Current.GetInstance<ILogger>())
        { }

        public AndroidMarshalService(ILogger logger)
        {
            _logger = logger;
        }

        public void SetThreadMarshal(object marshal)
        {
            _activity = marshal as Activity;
        }

        public bool Active
        {
            get { return _activity != null; }
        }

        public void RunOnUiThread(Action action)
        {
            if (action == null)
            {
                _logger.Error("AndroidMarshalService: {0}", "Action was null");
                throw new ArgumentNullException("action");
            }
            // Without an Activity there is no UI thread to post to, so the call logs and throws
            // instead.
            if (_activity == null)
            {
                _logger.Error("AndroidMarshalService: {0}", "Activity was null.");
                throw new NullReferenceException("_activity");
            }
            _activity.RunOnUiThread(action);
        }
    }
}

/*
 * Relays changes to the app's default shared preferences as a SharedPreferencesChanged event.
 * SetContext supplies the Activity. RegisterForPreferenceChanged subscribes this object as the
 * Android listener, and UnRegisterForPreferenceChanged removes it. Both of these only log and
 * return when no Activity has been set.
 */
using System;
using Android.Content;
using Android.Preferences;
using static GalaSoft.MvvmLight.Views.ActivityBase;
using Gemini.Shared;
using LANLADOR.Foundation.Common;
using Android.App;


namespace Gemini.Services
{
    using EventArgs = System.EventArgs;

    /// <summary>
    /// Deriving from Java.Lang.Object lets this instance be passed to Android as a Java listener.
    /// </summary>
    public class SharedPreferenceService : Java.Lang.Object, ISharedPreferenceService, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        private Activity _context;
        public event EventHandler SharedPreferencesChanged;
        public const string SyncOnLogoutPreferenceKey = "pref_sync_on_logout";
        public const string EnhancedSyncLogging = "enhanced_sync_logging";

        /// <summary>
        /// The event fires for every changed key; neither the key nor the preferences object is
        /// passed on to handlers.
        /// </summary>
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            if (SharedPreferencesChanged != null)
            {
                SharedPreferencesChanged(this, new EventArgs());
            }
        }

        public void SetContext(object context)
        {
            // A non-Activity context becomes null here rather than throwing.
            _context = context as Activity;
        }

        public void RegisterForPreferenceChanged()
        {
            if (_context == null)
            {
                Logger.GetLogger().Log("RegisterForPreferenceChanged() Activity is null");
                return;
            }
            PreferenceManager.GetDefaultSharedPreferences(_context).RegisterOnSharedPreferenceChangeListener((ISharedPreferencesOnSharedPreferenceChangeListener)this);
        }
        public void UnRegisterForPreferenceChanged()
        {
            if (_context == null)
            {
                Logger.GetLogger().Log("UnRegisterForPreferenceChanged() Activity is null");
                return;
            }
            PreferenceManager.GetDefaultSharedPreferences(_context).UnregisterOnSharedPreferenceChangeListener((ISharedPreferencesOnSharedPreferenceChangeListener)this);
        }

    }
}

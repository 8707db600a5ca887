using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Foundation.Utils.Logging;
using GalaSoft.MvvmLight.Ioc;
using Gemini.Services;
using Gemini.Shared;

namespace Gemini.Tests.Shared
{
    /// <summary>The services 011 resolves through the service locator, kept in memory.</summary>
    internal static class SharedServices
    {
        /// <summary>
        /// Test classes can run in parallel, so the check-then-register steps are done under one
        /// lock.
        /// </summary>
        private static readonly object Gate = new object();

        public static void Register()
        {
            lock (Gate)
            {
                ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
                // Registering again would fail, and it would also replace the binding that earlier
                // tests resolved, so this checks first.
                if (!SimpleIoc.Default.IsRegistered<IGuardBandingService>())
                    SimpleIoc.Default.Register<IGuardBandingService>(() => new GuardBandingService(new MemoryPreferences()));
                if (!SimpleIoc.Default.IsRegistered<IReferenceSerializer>())
                    SimpleIoc.Default.Register<IReferenceSerializer>(() => new MemoryReferenceSerializer());
                if (!SimpleIoc.Default.IsRegistered<ITimezoneService>())
                    SimpleIoc.Default.Register<ITimezoneService>(() => new UtcTimezone());
                if (!SimpleIoc.Default.IsRegistered<IAFLFoundationLoggingService>())
                    SimpleIoc.Default.Register<IAFLFoundationLoggingService>(() => new NullLogger());
            }
        }
    }

    internal class MemoryPreferences : IGenericPreferencesService
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string GetValueForKey(string key, string defaultValue)
        {
            // An unknown key returns the caller's default, which is how GuardBandingService falls
            // back to its built-in values.
            return _values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        public void SetValueForKey(string key, string value)
        {
            _values[key] = value;
        }
    }

    internal class MemoryReferenceSerializer : IReferenceSerializer
    {
        /// <summary>
        /// Entries are kept per engine index only. The test method passed to RetrieveReferenceData
        /// is not used.
        /// </summary>
        private readonly Dictionary<int, List<OltsReferenceData>> _archive = new Dictionary<int, List<OltsReferenceData>>();

        public void Init() { }

        public IList<OltsReferenceData> RetrieveReferenceData(Models.Constants.TestMethod testMethod, int engineIndex)
        {
            lock (_archive)
                return _archive.TryGetValue(engineIndex, out var list) ? new List<OltsReferenceData>(list) : null;
        }

        public OltsReferenceData[] RetrieveLastSavedReferenceData()
        {
            throw new NotSupportedException();
        }

        public bool SaveReference(OltsReferenceData newReferenceData, int engineIndex)
        {
            lock (_archive)
            {
                if (!_archive.TryGetValue(engineIndex, out var list))
                    _archive[engineIndex] = list = new List<OltsReferenceData>();
                // Contains uses OltsReferenceData's equality, so saving the same reference twice
                // stores it once. The method returns true either way.
                if (!list.Contains(newReferenceData))
                    list.Add(newReferenceData);
            }
            return true;
        }

        public void ClearArchive()
        {
            lock (_archive)
                _archive.Clear();
        }
    }

    internal class UtcTimezone : ITimezoneService
    {
        /// <summary>
        /// Every query answers UTC, so timestamps in tests never depend on the machine's zone.
        /// </summary>
        public string GetLocalTimezone() { return "UTC"; }

        public string GetTzAbbreviation(string timezoneId, long date) { return "UTC"; }
    }

    /// <summary>
    /// Satisfies both logging interfaces and discards every entry.
    /// </summary>
    internal class NullLogger : ILogger, IAFLFoundationLoggingService
    {
        public void Verbose(string format, params object[] args) { }
        public void Info(string format, params object[] args) { }
        public void Info(string msg) { }
        public void Warning(string message) { }
        public void Error(string format, params object[] args) { }
        public void Error(string msg) { }
        public void Exception(string message, Exception ex) { }
        public void Debug(string msg) { }
        public void Debug(string format, params object[] args) { }
        public void LogEntry(object message, LANLADORLoggingLevel logLevel = LANLADORLoggingLevel.Default, Exception exception = null) { }
    }
}

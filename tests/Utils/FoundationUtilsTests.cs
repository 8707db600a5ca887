/*
 * Checks Foundation.Utils helpers: the debugging logger passes entries on to a logging service,
 * dictionary updates replace earlier values, and typed collection-change arguments check their
 * items' type. RecordingService keeps the last entry as header, message and level, so one string
 * comparison checks all three.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Foundation.Utils.Collections;
using Foundation.Utils.Logging;
using Xunit;

namespace Gemini.Tests.Utils
{
    /// <summary>The logging levels and collection helpers their callers use.</summary>
    public class FoundationUtilsTests
    {
        [Fact]
        public void DebuggingLoggerHandsEntriesToTheLoggingServiceWithItsLevel()
        {
            var service = new RecordingService();
            // These are static fields, so they change the logger for the whole process and not
            // just this test.
            LANLADORFoundationDebuggingLogger.StaticLoggingService = service;
            LANLADORFoundationDebuggingLogger.StaticHeader = "OLTS";
            LANLADORFoundationDebuggingLogger.MyLogger.MyLogEntry("started", LANLADORLoggingLevel.PRODUCTION_INFO);
            Assert.Equal("OLTS:started:PRODUCTION_INFO", service.Last);
        }

        [Fact]
        public void AddOrUpdateEntryAddsThenReplaces()
        {
            var values = new Dictionary<string, int>();
            values.AddOrUpdateEntry("a", 1);
            values.AddOrUpdateEntry("a", 2);
            Assert.Equal(2, values["a"]);
            // The second call replaced the value and did not add a second entry.
            Assert.Single(values);
        }

        [Fact]
        public void ChangeArgsRefuseItemsOfAnotherType()
        {
            var args = new NotifyCollectionChangedEventArgs<string>(NotifyCollectionChangedAction.Add, new List<object> { "x", null });
            // A null item is accepted next to strings, and both items are still counted.
            Assert.Equal(2, ((NotifyCollectionChangedEventArgs)args).NewItems.Count);
            // An int among string items makes the constructor throw.
            Assert.Throws<System.ArgumentException>(() => new NotifyCollectionChangedEventArgs<string>(NotifyCollectionChangedAction.Add, new List<object> { "x", 1 }));
        }

        private class RecordingService : IAFLFoundationLoggingService
        {
            public string Last;

            public void LogEntry(object message, LANLADORLoggingLevel logLevel = LANLADORLoggingLevel.Default, System.Exception exception = null)
            {
                // The cast throws if the logger passes any other message type, so the test also
                // checks the type it sends.
                var entry = (IAFLFoundationLoggerMessage)message;
                Last = entry.LoggerParameters.Header + ":" + entry.LogMessage + ":" + logLevel;
            }
        }
    }
}

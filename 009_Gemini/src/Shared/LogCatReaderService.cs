/*
 * Fetches a device log asynchronously and reports it through one completion listener. Start
 * registers for notifications about the log-fetch interface and optionally arms a timeout timer.
 * When the interface appears, the first matching device is resolved and its Get call delivers the
 * log. The timeout, the lookup error and the fetch completion share an interlocked flag, so only
 * the first of them reaches the listener.
 */
using System;
using System.Threading;
using LANLADOR.Foundation.Common;
using Gemini.Olts;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace Gemini.Shared
{
    public class LogCatReaderService
    {
        private Gemini.Olts.OnGetLogCatCompletedListener _logCatGotListener;
        private Timer _timeOut;
        /// <summary>
        /// 0 until a result has been reported, then 1; Interlocked.Exchange lets exactly one racing
        /// path see the 0.
        /// </summary>
        private int _resultReported;

        public LogCatReaderService(OnGetLogCatCompletedListener listener, double timeOutInMillis)
        {
            this._logCatGotListener = listener;
            // A timeout of zero or less means no timer, so only a result or error ends the wait.
            this._timeOut = (timeOutInMillis > 0) ? new Timer(timeOutInMillis) : null;
        }


        public void SetListener(OnGetLogCatCompletedListener listener)
        {
            _logCatGotListener = listener;
        }

        public void Start()
        {
            // Resets the report flag so a new run can report again.
            this._resultReported = 0;
            if (this._timeOut != null)
            {
                this._timeOut.Enabled = true;
                this._timeOut.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimedOutEvent);
            }

            try
            {
                GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener("IRogueDeviceLogFetchService", new OnInterfaceNotificationListener((string id, string address, int port, bool created) =>
                {
                    this.OnInterfaceDetected();
                }));
            }
            catch (Exception exception)
            {
                this.OnException(exception);
                // Reports the failure directly, without checking the report flag.
                _logCatGotListener.Invoke(null, exception);
            }
        }

        private void OnTimedOutEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Unregisters the interface notifications before disabling the timer, so no late
            // detection starts a fetch after the timeout.
            Stop();
            StopTimer();
            if (Interlocked.Exchange(ref this._resultReported, 1) == 0)
                _logCatGotListener.Invoke(null, new System.TimeoutException());
        }

        private void StopTimer()
        {
            if (this._timeOut != null)
            {
                this._timeOut.Enabled = false;
                // Nulling the timer makes later StopTimer calls do nothing.
                this._timeOut = null;
            }
        }

        public void Stop()
        {
            try
            {
                GeminiHardwareFactory.GetFactory().RemoveAllInterfaceNotifications("IRogueDeviceLogFetchService");
            }
            catch (Exception exception)
            {
                this.OnException(exception);
            }
        }

        private void OnInterfaceDetected()
        {
            GeminiHardwareFactory.GetFactory().FindDeviceIdByInterfaceId("IRogueDeviceLogFetchService", new OnDeviceIdFoundListener(ids => {
                // Only the first device id found is used, and the hardware returned for it is cast
                // to the log-fetch interface.
                IRogueDeviceLogFetchService logCatReader = (IRogueDeviceLogFetchService)GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(ids[0], false);
                this.OnInterfaceCreated(logCatReader);
                }), new OnErrorListener(exception =>
                {
                    this.OnException(exception);
                    if (Interlocked.Exchange(ref this._resultReported, 1) == 0)
                        this._logCatGotListener.Invoke(null, exception);
                }), 0, false);
        }

        private void OnInterfaceCreated(Gemini.Olts.IRogueDeviceLogFetchService logCatReader)
        {
            logCatReader.Get(new OnGetLogCatCompletedListener((log,exception) =>
            {
            if (exception != null)
            {
            this.OnException(exception);
            }
            this.StopTimer();
            // The timer is stopped before the flag check, so a completed fetch also ends the
            // timeout even when a result was already reported.
            if (Interlocked.Exchange(ref this._resultReported, 1) == 0)
                this._logCatGotListener.Invoke(log,exception);

            }));
        }

        private void OnException(System.Exception exception)
        {
            // Every error path goes through here, so any exception also disarms the timeout.
            this.StopTimer();
            LANLADOR.Foundation.Common.Logger.GetLogger().Log("LogCatReaderService Exception: {0}", new object[] { exception });
        }
    }
}

/*
 * Stands in for an optical power meter by answering requests synchronously with fixed values
 * instead of reaching hardware. The constructor builds one engine with index 0 and maps it to the
 * single wavelength 1550. GetEngines and GetWavelengths hand these stored objects back through
 * their callbacks, while GetDeviceInformation and TakeTest build fresh fixed results on each call.
 * The query methods throw ArgumentNullException for null arguments before any callback runs, and
 * no shown method invokes an error callback.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Olts
{
    /// <summary>
    /// an object to emulate an OPM.
    /// </summary>
    public class EmulatedOPM : IOPM, IEngineActivator
    {

        #region Instance Data

        /// <summary>
        /// Holds the one engine made in the constructor; GetEngines passes this list reference
        /// itself, so a caller that changes the list changes what later calls return.
        /// </summary>
        private List<OLTSEngine> _engines;
        /// <summary>
        /// GetWavelengths reads this through the indexer, so an engine that does not equal the
        /// stored key throws KeyNotFoundException instead of yielding an empty result.
        /// </summary>
        private Dictionary<OLTSEngine, int[]> _wavelengths;

        #endregion

        public EmulatedOPM()
        {
            _engines = new List<OLTSEngine>(1);
            _engines.Add(new OLTSEngine(0));
            _wavelengths = new Dictionary<OLTSEngine, int[]>();
            _wavelengths.Add(_engines[0], new int[] { 1550 });
        }

        #region Instance Methods

        #region IOPM Imeplementations

        public void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            #region Parameter Checking

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            #endregion

            // A new DeviceInformation is built on every call, stamped with the current time;
            // useCache is ignored, so nothing is cached.
            callback.Invoke(new DeviceInformation("0.0.1", "0.0.0.1", "EMU1234", DateTime.Now, "OPMEmulator", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }

        public void GetEngines(OnEnginesReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            #region Parameter Checking

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            #endregion

            // wrap up the results in a put into the callback.
            callback.Invoke(_engines);
        }

        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            #region Parameter Checking

            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to get wavelengths.");
            }

            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            #endregion

            // wrap up the results in a put into the callback.
            callback.Invoke(_wavelengths[engine], engine);
        }

        public void ActivateEngines(List<OLTSEngine> engines, List<int> linkDelays, bool cleanFirst, GeminiModes mode, OnActivated successCallback, OnErrorListener exceptionCallback)
        {
            // Reports success at once on the caller's thread; the engines, link delays, clean flag
            // and mode are not used.
            successCallback();
        }

        public void SetOnTestDataReceived(OnTestDataReceived<List<OPMTestData>> dataReceived)
        {
            // nothing to do here
        }

        /// <summary>
        /// Neither StartLiveData nor StopLiveData calls activated or errorCallback, so a caller
        /// that waits for either gets no reply.
        /// </summary>
        public void StartLiveData(OLTSEngine engine, int wavelength, OnActivated activated, OnErrorListener errorCallback)
        {

        }

        public void StopLiveData(OLTSEngine engine, OnActivated activated, OnErrorListener errorCallback)
        {

        }

        /// <summary>
        /// The result echoes the requested wavelength with a fixed power of 4 and IsWaveId set;
        /// opmType is not used, so a call with wavelength 1310 yields Wavelength 1310 and
        /// PowerMeasurement 4.
        /// </summary>
        public void TakeTest(OLTSEngine engine, int wavelength, OPMType opmType, OnTestDataReceived<OPMTestData> callback, OnErrorListener exceptionCallback)
        {
            #region Parameter Checking

            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to get wavelengths.");
            }
            
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }

            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            #endregion

            // wrap up the results in a put into the callback.
            callback(new OPMTestData() { IsWaveId = true, Tone = null, PowerMeasurement = 4d, Wavelength = wavelength});
        }

        #endregion

        #endregion
    }
}

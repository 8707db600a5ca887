using System;
using System.Collections.Generic;
using System.Linq;

namespace Gemini.Olts
{
    public class EmulatedOLS : IOLS, IEngineActivator
    {
        /// <summary>
        /// Kept in a List so that GetEngines can hand it out and SetState can check membership with
        /// Contains.
        /// </summary>
        private List<OLTSEngine> _engines;
        /// <summary>
        /// Keyed by engine instance. A lookup with an engine that matches no key makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        private Dictionary<OLTSEngine, List<int>> _wavelengths;
        /// <summary>
        /// Mode, tone and selected wavelengths are single fields shared by every engine rather than
        /// stored per engine.
        /// </summary>
        private OLSModes _mode;
        /// <summary>
        /// Stays 0 until a Tone-mode SetState succeeds, and only Tone-mode calls change it.
        /// </summary>
        private int _tone;
        /// <summary>
        /// Holds the caller's list reference from SetState, not a copy. It is null until the first
        /// SetState.
        /// </summary>
        private IList<int> _selectedWavelenghts;

        public EmulatedOLS()
        {
            _engines = new List<OLTSEngine>(1) {new OLTSEngine(0)};
            _wavelengths = new Dictionary<OLTSEngine, List<int>>() {{_engines[0], new List<int>(1){1550} }  };
            _mode = OLSModes.Off;
        }

        /// <summary>
        /// Ignores every argument and reports success at once. A null successCallback raises
        /// NullReferenceException.
        /// </summary>
        public void ActivateEngines(List<OLTSEngine> engines, List<int> linkDelays, bool cleanFirst, GeminiModes mode, OnActivated successCallback, OnErrorListener exceptionCallback)
        {
            successCallback.Invoke();
        }

        public void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }
            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // Fixed identity strings. The timestamp is taken from DateTime.Now on each call.
            callback.Invoke(new DeviceInformation("0.0.1", "0.0.0.1", "EMU1234", DateTime.Now, "OLSEmulator", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }

        public void GetEngines(OnEnginesReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }
            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // Passes the internal list itself, so any change a caller makes to it is seen by later
            // calls and by SetState's membership check.
            callback.Invoke(_engines);
        }

        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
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

            // The only engine with an entry is _engines[0].
            callback.Invoke(_wavelengths[engine], engine);
        }

        public void GetTones(OLTSEngine engine, OnToneReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to get tones");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }
            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // These two values match the only tones that SetState accepts.
            callback.Invoke(new List<int>(2){1000, 2000});
        }

        public void SetState(OLTSEngine engine, OLSModes mode, IList<int> wavelengths, int tone, OnOLSStateChanged callback, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to get tones");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }
            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }
            // Contains uses the list's equality comparison, so an engine built separately with the
            // same id may not match.
            if (!_engines.Contains(engine))
            {
                throw new ArgumentException("engine does not belong to the specified device.", "engine");
            }

            // Every wavelength is validated before any field changes, so a rejected call leaves
            // the previous state intact. An empty list passes, and a null list fails in the
            // foreach.
            IList<int> supported = _wavelengths[engine];
            foreach (int wavelength in wavelengths)
            {
                if (!supported.Contains(wavelength))
                {
                    throw new ArgumentException(string.Format("Engine does not support {0} wavelength.", wavelength), "wavelengths");
                }
            }

            // The tone is only checked and stored in Tone mode. For example, SetState(Tone, 1000)
            // followed by SetState(Off, tone 5) still reports 1000.
            if (mode == OLSModes.Tone)
            {
                switch (tone)
                {
                    case 1000:
                    case 2000:
                        _tone = tone;
                        break;

                    default:
                        throw new ArgumentException(string.Format("Engine does not support a tone of {0}.", tone), "tone");
                }
            }

            // State is committed only after all checks pass, and the callback receives the
            // committed values.
            _mode = mode;
            _selectedWavelenghts = wavelengths;
            callback.Invoke(engine, _mode, _tone, _selectedWavelenghts);
        }

        public void GetState(OLTSEngine engine, OnOLSStateChanged callback, OnErrorListener exceptionCallback)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine", "engine must be specified to get tones");
            }
            if (callback == null)
            {
                throw new ArgumentNullException("callback", "callback must not be null.");
            }
            if (exceptionCallback == null)
            {
                throw new ArgumentNullException("exceptionCallback", "exceptionCallback can not be null.");
            }

            // Reports the shared state for any non-null engine, without checking membership.
            // Before any SetState it reports Off, tone 0 and a null wavelength list.
            callback.Invoke(engine, _mode, _tone, _selectedWavelenghts);
        }
    }
}

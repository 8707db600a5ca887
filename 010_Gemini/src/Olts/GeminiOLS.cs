/*
 * Controls an optical light source through the Gemini request protocol. It uses the _protocol
 * inherited from GeminiDevice. SetState and GetState validate their arguments by throwing
 * synchronously, then build a GeminiRequest and send it with a 10000 timeout and one retry.
 * Results and transport or firmware errors come back through the callbacks. Tones come from a
 * fixed three-entry list, and a wavelength query is answered with NotImplementedException through
 * the error callback. Two static converters translate between the API's OLSModes and the
 * firmware's OlsModes, and each maps any unlisted value to Off.
 */
using System;

using LANLADOR.Foundation.Common;
using System.Collections.Generic;


namespace Gemini.Olts
{
    public class GeminiOLS : GeminiDevice, IOLS, IEngineActivator
    {
        /// <summary>
        /// Passed as the timeout argument of every SendRequest call in this class, together with
        /// retries:1.
        /// </summary>
        private const int DEFAULT_OLS_TIMEOUT = 10000;
        /// <summary>
        /// The only tone values SetState accepts in Tone mode; GetTones reports this same array.
        /// </summary>
        private int[] _defaultTones = new int[] { 330, 1000, 2000 };

        public GeminiOLS(FoundationPipe pipe) : base(pipe)
        {
        }

        public void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            exceptionCallback(new NotImplementedException());
        }

        public void GetTones(OLTSEngine engine, OnToneReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            callback(_defaultTones);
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

            IList<int> _supportedWavelengths = engine.Wavelengths;
            // Each requested wavelength must appear in engine.Wavelengths, otherwise an
            // ArgumentException is thrown before anything is sent. An empty list passes this
            // check.
            foreach (int wavelength in wavelengths)
            {
                if (!_supportedWavelengths.Contains(wavelength))
                {
                    throw new ArgumentException(string.Format("Engine does not support {0} wavelength.", wavelength), "wavelengths");
                }
            }

            // The tone is checked only in Tone mode: 1000 passes, 500 throws. In any other mode
            // the tone is sent unchecked.
            if (mode == OLSModes.Tone)
            {
                bool toneIsSupported = false;
                foreach (int _tone in _defaultTones)
                {
                    toneIsSupported |= tone == _tone;
                }
                if (!toneIsSupported)
                {
                    throw new ArgumentException(string.Format("Engine does not support a tone of {0}.", tone), "tone");
                }
            }


            OlsModes firmawareMode = ConvertApiModesToGenerated(mode);
            // The engine ID is set both on the outer request and on the nested OLS request.
            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.SetLocalOlsState,
                engine_id = engine.ID,
                ols_request = new GeminiSetOlsRequest()
                {
                    engine_id = engine.ID,
                    tone = tone,
                    mode = firmawareMode
                }
            };
            for (int i = 0; i < wavelengths.Count; i++)
            {
                request.ols_request.wavelengths.Add (wavelengths[i]);
            }

            // Transport errors are checked first, then a nonzero firmware error_code, which
            // GeminiErrors maps to an exception. On success the callback echoes the requested
            // mode, tone and wavelengths rather than values read back from the device.
            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }
                if (response.error_code != 0)
                {
                    exceptionCallback(GeminiErrors.GetException(response.error_code));
                    return;
                }

                callback(engine, mode, tone, wavelengths);
            }, DEFAULT_OLS_TIMEOUT, retries:1);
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

            GeminiRequest request = new GeminiRequest()
            {
                type = MessageTypes.GetOlsState,
                engine_id = engine.ID
            };

            _protocol.SendRequest(request, (response, error) =>
            {
                if (error != null)
                {
                    exceptionCallback(error);
                    return;
                }
                // Both a null response and a response without ols_response are reported as
                // ArgumentNullException through exceptionCallback rather than thrown.
                if (response == null)
                {
                    exceptionCallback(new ArgumentNullException("response", "firmware returned a null response."));
                    return;
                }
                GeminiOlsStateResponse stateResponse = response.ols_response;
                if (stateResponse == null)
                {
                    exceptionCallback(new ArgumentNullException("response", "firmware returned a null response"));
                    return;
                }

                OLSModes mode = ConvertGeneratedModesToApi(stateResponse.mode);
                // Unlike SetState, this reports the mode, tone and wavelengths the firmware
                // returned.
                callback(engine, mode, stateResponse.tone, stateResponse.wavelengths);
            }, DEFAULT_OLS_TIMEOUT, retries: 1);
        }

        private static OLSModes ConvertGeneratedModesToApi(OlsModes mode)
        {
            // Starting from Off means any firmware mode not matched below maps to Off.
            OLSModes hostModes = OLSModes.Off;
            switch (mode)
            {
                case OlsModes.Off:
                    hostModes = OLSModes.Off;
                    break;
                case OlsModes.ContinuousWave:
                    hostModes = OLSModes.ContinuousWave;
                    break;
                case OlsModes.Tone:
                    hostModes = OLSModes.Tone;
                    break;
                case OlsModes.WaveId:
                    hostModes = OLSModes.WaveId;
                    break;
            }
            return hostModes;
        }

        private static OlsModes ConvertApiModesToGenerated(OLSModes mode)
        {
            OlsModes firmawareMode;
            switch (mode)
            {
                case OLSModes.Off:
                    firmawareMode = OlsModes.Off;
                    break;
                case OLSModes.ContinuousWave:
                    firmawareMode = OlsModes.ContinuousWave;
                    break;
                case OLSModes.Tone:
                    firmawareMode = OlsModes.Tone;
                    break;
                case OLSModes.WaveId:
                    firmawareMode = OlsModes.WaveId;
                    break;
                // Any API mode not listed above is sent to the firmware as Off.
                default:
                    firmawareMode = OlsModes.Off;
                    break;
            }
            return firmawareMode;
        }
    }
}

/*
 * Per-engine light-source control: the wavelengths and tones to choose from, and reading or
 * setting a mode with its wavelengths and tone.
 */
using System.Collections.Generic;

namespace Gemini.Olts
{
    public interface IOLS : IEngineActivator
    {
        #region general

        void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetTones(OLTSEngine engine, OnToneReceived callback, OnErrorListener exceptionCallback, bool useCache = false);


        void SetState(OLTSEngine engine, OLSModes mode, IList<int> wavelengths, int tone, OnOLSStateChanged callback, OnErrorListener exceptionCallback);

        void GetState(OLTSEngine engine, OnOLSStateChanged callback, OnErrorListener exceptionCallback);
        #endregion
    }

    /// <summary>
    /// Off is 0 here but 1 in the serialized OlsModes, so a direct cast between them shifts each
    /// value by one (Tone is 1 here, 2 there), and Universal has no counterpart there.
    /// </summary>
    public enum OLSModes { Off, Tone, WaveId, ContinuousWave, Universal };
}

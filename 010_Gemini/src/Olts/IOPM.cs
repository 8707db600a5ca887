/*
 * Optical power meter contract: wavelength and device queries, plus starting live readings at one
 * wavelength and stopping them. Start and stop report only activation or error. The only listener
 * that carries readings is the List<OPMTestData> one set through SetOnTestDataReceived.
 */
using System.Collections.Generic;

namespace Gemini.Olts
{
    public interface IOPM : IEngineActivator
    {
        void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void SetOnTestDataReceived(OnTestDataReceived<List<OPMTestData>> dataReceived);

        void StartLiveData(OLTSEngine engine, int wavelength, OnActivated activated, OnErrorListener errorCallback );

        void StopLiveData(OLTSEngine engine, OnActivated activated, OnErrorListener errorCallback);
    }
}

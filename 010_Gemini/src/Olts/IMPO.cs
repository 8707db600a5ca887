/*
 * Extends the OLTS contract with MPO-specific operations: switch and module device information, a
 * running flag, channel selection, and polarity-aware overloads of the two- and three-jumper
 * references and of PerformTests. The MPO PerformTests adds the channels to test, project and
 * fiber group names, a CancellationTokenSource and a debugDontStopRemote flag that defaults to
 * false.
 */
using System.Collections.Generic;
using System.Threading;

namespace Gemini.Olts
{
    public interface IMPO : IOLTS, IEngineActivator
    {
        #region general

        void GetSwitchDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetModuleDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        bool IsRunning { get; }

        /// <summary>
        /// Overloads the IOLTS method of the same name by adding MPOPolarity, so an implementer of
        /// IMPO supplies both versions.
        /// </summary>
        void MeasureOltsTwoJumperReference(OLTSEngine engine, MPOPolarity polarity,
        TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
        OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
        OnErrorListener exceptionCallback);

        void MeasureOltsThreeJumperReference(OLTSEngine engine, MPOPolarity polarity,
        TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
        OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
        OnErrorListener exceptionCallback);

        void PerformTests(OLTSEngine engine, MPOPolarity polarity, IList<int> channelsToTest, TestTypes tests,
        TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
        Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
        Dictionary<string, ORLTestData> minOrlReferences,
        Dictionary<string, ORLTestData> maxOrlReferences,
        string projectName, string fiberGroupName,
        OnMPOTestDataListener callback,
        OnErrorListener exceptionCallback, CancellationTokenSource tokenSource, bool debugDontStopRemote = false);

        void PerformRemoteTest(OLTSEngine engine, MPOPolarity polarity, OnDoneListener callback, OnMpoProgressListener progressListener, OnErrorListener errorCallback);

        void CancelOngoingTest();

        /// <summary>
        /// Reports the new channel through OnChannelChangedListener, or a failure through the error
        /// listener.
        /// </summary>
        void SetChannel(int channelNumber, OnChannelChangedListener successCallback, OnErrorListener errorCallback);
        #endregion
    }
}

/*
 * Declares the callback-driven surface of an emulated MPO tester: engine listing and mode setup,
 * device and role queries, reference measurements, multi-channel tests and message passing. Every
 * operation reports through listener delegates instead of returning results, and the getters take
 * a useCache flag that defaults to false. Unlike IMPO, it inherits nothing. Its PerformTests takes
 * PowerTestData rather than ORLTestData for the ORL references and has no cancellation token, so
 * cancellation goes through CancelOngoingTest.
 */
using System.Collections.Generic;

namespace Gemini.Olts
{
    public interface IEmulatedMPO
    {
        #region Engine Methods

        void GetEngines(OnEnginesReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void CleanSlate(OnDoneListener listener, OnErrorListener exceptionCallback);

        /// <summary>
        /// Takes only the modes; IOLTS also declares an overload with a link-delay list, which this
        /// contract lacks.
        /// </summary>
        void SetMode(List<EngineModes> modes, OnDoneListener listener, OnErrorListener exceptionCallback);

        #endregion

        void GetSwitchDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetModuleDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        bool IsRunning { get; }

        void GetIsMainOrRemote(OnIsMainOrRemoteReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void SetIsMainOrRemote(bool isMain, OnMessageSent callback, OnErrorListener exceptionCallback);

        void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void MeasureOltsTwoJumperReference(OLTSEngine engine, MPOPolarity polarity,
        TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
        OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
        OnErrorListener exceptionCallback);

        /// <summary>
        /// Same parameters as the two-jumper call, with no cord length of the kind the IOLTS
        /// three-jumper variant takes.
        /// </summary>
        void MeasureOltsThreeJumperReference(OLTSEngine engine, MPOPolarity polarity,
        TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
        OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
        OnErrorListener exceptionCallback);

        void MeasureOrlMinReference(OLTSEngine engine, IList<int> wavelengths, OnReferencesReceived<PowerTestData> onOrlMinRefReceived, OnErrorListener exceptionCallback);

        void MeasureOrlMaxReference(OLTSEngine engine, IList<int> wavelengths, OnReferencesReceived<PowerTestData> onOrlMaxRefReceived, OnErrorListener exceptionCallback);

        /// <summary>
        /// Takes every reference set as a string-keyed dictionary, along with project and fiber
        /// group names, and delivers results through OnMPOTestDataListener.
        /// </summary>
        void PerformTests(OLTSEngine engine, MPOPolarity polarity, IList<int> channelsToTest, TestTypes tests,
        TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
        Dictionary<string, PowerTestData> lossReferences, Dictionary<string, LengthTestData> lengthReferences,
        Dictionary<string, PowerTestData> minOrlReferences,
        Dictionary<string, PowerTestData> maxOrlReferences,
        string projectName, string fiberGroupName,
        OnMPOTestDataListener callback,
        OnErrorListener exceptionCallback);

        void PerformRemoteTest(OLTSEngine engine, MPOPolarity polarity, OnDoneListener callback, OnMpoProgressListener progressListener, OnErrorListener errorCallback);

        void CancelOngoingTest();

        void SendOLTSMessage(OLTSEngine engine, OLTSMessage message, OnMessageSent callback, OnErrorListener exceptionCallback);

        void SetOnStateChanged(OnStateChangedListener callback);

        void SetOnOLTSMessageReceived(OnOLTSMessageReceived callback);
    }

    /// <summary>
    /// Parameterless notification delegate with no return value.
    /// </summary>
    public delegate void IsMeasuringListener();
}

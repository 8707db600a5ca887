/*
 * Declares the callback-driven OLTS tester: engine setup and role, device and wavelength queries,
 * the reference measurements, the tests themselves and message passing. Tests take their
 * references as string-keyed dictionaries of PowerTestData, LengthTestData and ORLTestData. The
 * one-jumper reference is split into three calls that pass results forward. Most operations report
 * through listener delegates, with Task-based versions for tests, the main or remote role, and
 * link delay.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Gemini.Olts
{
    public interface IOLTS : IEngineActivator
    {
        void GetDebugInfo(OLTSEngine engine, OnDebugInfoReceived callback, OnErrorListener exceptionCallback);

        #region general

        void CleanSlate(OnDoneListener listener, OnErrorListener exceptionCallback);

        /// <summary>
        /// Takes link delays alongside the modes; the overload below omits them.
        /// </summary>
        void SetMode(List<EngineModes> modes, List<int> linkDelays, OnDoneListener listener, OnErrorListener exceptionCallback);

        /// <summary>
        /// SetMode with default arguments
        /// </summary>
        void SetMode(List<EngineModes> modes, OnDoneListener listener, OnErrorListener exceptionCallback);

        void GetWavelengths(OLTSEngine engine, OnWavelengthsReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetIsMainOrRemote(OnIsMainOrRemoteReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);

        /// <summary>
        /// Step two takes a stepOneLossResults dictionary and step three takes a stepTwoLossResults
        /// one, so the three steps run in order, each feeding the next.
        /// </summary>
        void MeasureOltsOneJumperReferenceStepOne(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
                                        OnReferencesReceived<PowerTestData> onLossRefReceived,
                                        OnErrorListener exceptionCallback);

        void MeasureOltsOneJumperReferenceStepTwo(OLTSEngine engine,
                                     TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
                                     Dictionary<string, PowerTestData> stepOneLossResults,
                                     OnReferencesReceived<PowerTestData> onLossRefReceived,
                                     OnErrorListener exceptionCallback);

        /// <summary>
        /// Only this last step reports both loss and length references; the first two report loss
        /// alone.
        /// </summary>
        void MeasureOltsOneJumperReferenceStepThree(OLTSEngine engine,
                                      TestDirections testDirections, IList<double> iors, IList<int> wavelengths,
                                      Dictionary<string, PowerTestData> stepTwoLossResults,
                                      OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
                                      OnErrorListener exceptionCallback);

        void MeasureOltsTwoJumperReference(OLTSEngine engine,
                                   TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
                                   OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
                                   OnErrorListener exceptionCallback);


        void MeasureOltsSelfReference(OLTSEngine engine,
                             TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
                             OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
                             OnErrorListener exceptionCallback);

        /// <summary>
        /// Unlike the two-jumper and self-reference calls, this one also takes calCordLength.
        /// </summary>
        void MeasureOltsThreeJumperReference(OLTSEngine engine,
                                 TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType, double calCordLength,
                                 OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
                                 OnErrorListener exceptionCallback);

        /// <summary>
        /// Both ORL reference calls report an untyped IList&lt;object&gt;, so receivers must check
        /// element types. The tests below take ORL references as ORLTestData dictionaries instead.
        /// </summary>
        void MeasureOrlMinReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
                       OnTestDataReceived<IList<object>> onOrlMinRefReceived,
                       OnErrorListener exceptionCallback);

        void MeasureOrlMaxReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
                       OnTestDataReceived<IList<object>> onOrlMaxRefReceived,
                       OnErrorListener exceptionCallback);

        /// <summary>
        /// The OPM reference needs no directions or IORs, only wavelengths and the OPM type.
        /// </summary>
        void MeasureOpmReference(OLTSEngine engine, IList<int> wavelengths, OPMType opmType,
                       OnReferencesReceived<PowerTestData> callback,
                       OnErrorListener exceptionCallback);

        /// <summary>
        /// Takes no direction or references, unlike PerformTests.
        /// </summary>
        void PerformSingleSidedOrlTest(OLTSEngine engine, IList<double> iors, IList<int> wavelengths, OnTestDataReceived<IList<object>> callback, OnErrorListener exceptionCallback);

        /// <summary>
        /// tests selects which measurements run, every reference dictionary is string-keyed, and
        /// results arrive as an IList&lt;object&gt; whose element types callers must check.
        /// </summary>
        void PerformTests(OLTSEngine engine, TestTypes tests,
            TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences,
            Dictionary<string, ORLTestData> maxOrlReferences,
            OnTestDataReceived<IList<object>> callback,
            OnErrorListener exceptionCallback);

        /// <summary>
        /// Task version of PerformTests that returns the same IList&lt;object&gt; and takes a
        /// CancellationTokenSource in place of callbacks.
        /// </summary>
        Task<IList<object>> PerformTestsAsync(OLTSEngine engine, TestTypes tests,
            TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
            Dictionary<string, PowerTestData> lossReferences,
            Dictionary<string, LengthTestData> lengthReferences,
            Dictionary<string, ORLTestData> minOrlReferences,
            Dictionary<string, ORLTestData> maxOrlReferences, CancellationTokenSource source);

        void SendOLTSMessage(OLTSEngine engine, OLTSMessage message, OnMessageSent callback, OnErrorListener exceptionCallback);

        void SetIsMainOrRemote(bool isMain, OnMessageSent callback, OnErrorListener exceptionCallback);

        /// <summary>
        /// Task version of SetIsMainOrRemote, cancelled through a CancellationTokenSource.
        /// </summary>
        Task SetIsMainOrRemoteAsync(bool isMain, CancellationTokenSource cancelSource);

        void SetOnStateChanged(OnStateChangedListener callback);

        void SetOnOLTSMessageReceived(OnOLTSMessageReceived callback);

        /// <summary>
        /// Takes a CancellationToken rather than a source, unlike the other async calls here. The
        /// length, the engines and the delays come in as separate arguments.
        /// </summary>
        Task SetLinkDelayAsync(int length, IList<OLTSEngine> engines, IList<int> linkDelays, CancellationToken cancellationToken);

        void SetLinkDelay(int length, IList<OLTSEngine> engines, IList<int> linkDelays,
            OnDoneListener listener, OnErrorListener exceptionCallback);
        #endregion
    }
}

/*
 * Drives MPO test hardware: mode setup, single-step referencing, OLTS and remote tests, channel
 * selection and cancellation. Listeners learn of progress through the five events as well as the
 * callbacks given to RunOltsTest. Referencing takes MPOPolarity, while RunOltsTest and
 * RunRemoteTest take MpoPolarity, a separately named type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Olts;
using Gemini.Shared;

namespace Gemini.Devices
{
    public interface IMpoDevice
    {
        event EventHandler<TestBeganEventArgs> TestBeganEvent;
        event EventHandler<TestInProgressEventArgs> TestInProgressEvent;
        event EventHandler<TestFinishedEventArgs> TestFinishedEvent;
        event EventHandler<TestCancelledEventArgs> TestCancelledEvent;
        event EventHandler<EngineStateEventArgs> EngineStateChangedEvent;
        bool IsRunning { get; }
        Task EnableMainMode();
        Task EnableRemoteMode();
        Task SetOltsMode(Dictionary<int, GeminiModes> modes, List<int> linkDelays);
        Task SetOltsMode(Dictionary<int, GeminiModes> modes);
        void CancelTest();

        Task<OltsReferenceData> RunSingleStepReferencing(
            ReferencingMethod referencingMethod,
            int engineIndex,
            MPOPolarity polarity,
            FiberType fiberType,
            TestDirections direction,
            double calCordLength);

        /// <summary>
        /// onProgress receives a float, and onProgressDetails receives one int-keyed OLTSResult
        /// pair at a time, the same pair type that the returned dictionary holds. A whole
        /// CancellationTokenSource is passed rather than a token.
        /// </summary>
        Task<Dictionary<int, OLTSResult>> RunOltsTest(int engineIndex, FiberType fiberType,
          MpoPolarity polarity, List<Int32> channelsToTest, TestDirections direction,
            string projectName, string fiberGroupName,
            Action<float> onProgress, Action<KeyValuePair<int, OLTSResult>> onProgressDetails,
            CancellationTokenSource tokenSource);

        Task RunRemoteTest(int engineIndex, MpoPolarity polarity);

        void SetChannel(int channelNumber, Gemini.Olts.OnErrorListener errorCallback);
    }
}

/*
 * Tests the Gemini request and response clients against a device node emulated in the same
 * process. Connect joins two routers and puts a handler on the device's port-20 service pipe. The
 * handler reads each protobuf GeminiRequest and writes the handler's GeminiResponse back to the
 * sender. The app side gets a client pipe to that service. DirectProtocol and Send turn the
 * callback-based SendRequest into an awaitable task capped at five seconds.
 * ParallelGeminiProtocol.GetSingleton and SimpleIoc.Default are process-wide, and each test that
 * builds a link uses its own pair of node addresses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Olts;
using Gemini.Tests.Foundation;
using LANLADOR.Foundation.Common;
using ProtoBuf;
using Xunit;

namespace Gemini.Tests.Olts
{
    /// <summary>GeminiRequest/GeminiResponse over a Foundation pipe between two nodes, and the rules the clients rest on.</summary>
    public class ProtocolTests
    {
        /// <summary>Joins an app node to a device node whose port 20 answers each request with handler's response (none when it returns null); returns the app's pipe to it.</summary>
        private static FoundationPipe Connect(string app, string device, Func<GeminiRequest, GeminiResponse> handler)
        {
            // Both routers come back already linked by PairedDataLink, so nodes need only their
            // string addresses and no real transport.
            var (appRouter, deviceRouter) = PairedDataLink.JoinRouters(app, device);
            var service = deviceRouter.CreateServicePipe(20);
            // The callback gets the sender's address and port, and the reply goes back to exactly
            // those, which is where the app's client pipe listens.
            service.SetOnDataReceived((address, port, data) =>
            {
                // Each received datagram is read as one whole GeminiRequest, and the test's
                // handler runs on the device side for it.
                var response = handler(Serializer.Deserialize<GeminiRequest>(new MemoryStream(data)));
                // A null from the handler sends nothing, which is how tests make a device that
                // never answers.
                if (response == null)
                    return;
                var stream = new MemoryStream();
                Serializer.Serialize(stream, response);
                // Only the written bytes go out: ToArray and Length cover the serialized response
                // and nothing past it.
                service.WriteData(stream.ToArray(), 0, (int)stream.Length, address, port);
            });
            // The client pipe targets the device address on port 20, the same port the service
            // pipe was created on.
            return appRouter.CreateClientPipe(device, 20);
        }

        /// <summary>
        /// Gives a DirectGeminiProtocol that is already bound to the pipe, so a test can send on it
        /// right away.
        /// </summary>
        private static DirectGeminiProtocol DirectProtocol(FoundationPipe pipe)
        {
            var protocol = new DirectGeminiProtocol();
            protocol.SetPipe(pipe);
            return protocol;
        }

        /// <summary>
        /// A non-null error faults the task, so Assert.ThrowsAsync sees the exception the protocol
        /// mapped from the device's code. If no callback ever runs, WaitAsync fails with a
        /// TimeoutException after five seconds. The Try calls make a second callback do nothing.
        /// </summary>
        private static Task<GeminiResponse> Send(IGeminiProtocol protocol, GeminiRequest request)
        {
            var done = new TaskCompletionSource<GeminiResponse>();
            protocol.SendRequest(request, (response, error) =>
            {
                if (error != null) done.TrySetException(error); else done.TrySetResult(response);
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task RequestGetsTheDeviceResponseAndErrorCodesBecomeExceptions()
        {
            // The handler echoes type and id and copies the request's tag into error_code, so a
            // test chooses the device's error by setting tag. For engine_id 7 the serial is "SN7".
            var protocol = DirectProtocol(Connect("10101", "10102", request => new GeminiResponse
            {
                type = request.type,
                messageId = request.message_id,
                error_code = request.tag,
                info_response = new GeminiDeviceInfoResponse { serial_number = "SN" + request.engine_id }
            }));

            // No tag is set, so error_code is 0 and the call succeeds.
            var response = await Send(protocol, new GeminiRequest { type = MessageTypes.GetDeviceInformation, engine_id = 7 });
            Assert.Equal(MessageTypes.GetDeviceInformation, response.type);
            Assert.Equal("SN7", response.info_response.serial_number);

            // Tag Busy makes the device answer with the Busy code, which the protocol raises as
            // HardwareBusyException.
            var busy = new GeminiRequest { type = MessageTypes.GetEngines, tag = (int)GeminiErrorCodes.Busy };
            await Assert.ThrowsAsync<HardwareBusyException>(() => Send(protocol, busy));
            // SendRequest writes the message id into the request object it was given, and the
            // second request's id is one more than the first reply's echoed id.
            Assert.Equal(response.messageId + 1, busy.message_id);
        }

        [Fact]
        public async Task UnansweredRequestIsResentThenTimesOut()
        {
            // Counts the requests the device handled. Interlocked is used because the handler runs
            // on the link's thread, not the test's.
            int received = 0;
            var protocol = DirectProtocol(Connect("10111", "10112", request => { Interlocked.Increment(ref received); return null; }));

            var done = new TaskCompletionSource<Exception>();
            // With the extra arguments 200 and 2, the callback gets only the error. The count
            // checked below shows that the device is sent the request twice before the
            // TimeoutException.
            protocol.SendRequest(new GeminiRequest { type = MessageTypes.GetEngines }, (response, error) => done.TrySetResult(error), 200, 2);

            Assert.IsType<TimeoutException>(await done.Task.WaitAsync(TimeSpan.FromSeconds(5)));
            // Both sends reached the handler, and the count is read only after the final timeout.
            Assert.Equal(2, received);
        }

        [Fact]
        public async Task LateReplyToATimedOutRequestIsNotTakenForTheNextReply()
        {
            int received = 0;
            var protocol = DirectProtocol(Connect("10131", "10132", request =>
            {
                // The first request is answered after it has timed out; the next one well after that late reply
                // (requests are handled in turn, but each reply is written on its own pool task).
                Thread.Sleep(Interlocked.Increment(ref received) == 1 ? 600 : 300);
                return new GeminiResponse
                {
                    type = request.type,
                    messageId = request.message_id,
                    info_response = new GeminiDeviceInfoResponse { serial_number = "SN" + request.engine_id }
                };
            }));

            var done = new TaskCompletionSource<Exception>();
            // There is a single attempt, so the callback gets a TimeoutException at about 200 ms,
            // while the device is still in its 600 ms sleep.
            protocol.SendRequest(new GeminiRequest { type = MessageTypes.GetDeviceInformation, engine_id = 1 }, (response, error) => done.TrySetResult(error), 200, 1);
            Assert.IsType<TimeoutException>(await done.Task.WaitAsync(TimeSpan.FromSeconds(5)));

            // The reply for engine 1 (around 600 ms) lands before this one's (around 900 ms).
            // "SN2" shows that the late "SN1" reply was not handed to this request.
            var response = await Send(protocol, new GeminiRequest { type = MessageTypes.GetDeviceInformation, engine_id = 2 });
            Assert.Equal("SN2", response.info_response.serial_number);
        }

        [Fact]
        public async Task ARequestThatReusesTheIdOfATestRefusedAsNotLinkedGetsItsOwnReply()
        {
            // This is the process-wide instance, and InitializeNextLayers gives it this test's
            // pipe.
            var protocol = ParallelGeminiProtocol.GetSingleton();
            // Only PerformOltsTest is refused with StartOltsTestNotLinked, and every other type
            // answers with code 0.
            protocol.InitializeNextLayers(Connect("10141", "10142", request => new GeminiResponse
            {
                type = request.type,
                messageId = request.message_id,
                error_code = request.type == MessageTypes.PerformOltsTest ? (int)GeminiErrorCodes.StartOltsTestNotLinked : 0
            }));

            var refused = new GeminiRequest { type = MessageTypes.PerformOltsTest };
            await Assert.ThrowsAsync<StartOltsTestNotLinkedException>(() => Send(protocol, refused));
            // Ids wrap at 100 and each read takes one: the next request gets the refused one's id.
            while (protocol.CurrentMessageId != (refused.message_id + 99) % 100) { }
            // If the refused test had id 42, the loop stops after reading 41, so this GetEngines
            // request is sent with id 42. Its reply must come back as GetEngines, not as the
            // refused test.
            Assert.Equal(MessageTypes.GetEngines, (await Send(protocol, new GeminiRequest { type = MessageTypes.GetEngines })).type);
        }

        [Fact]
        public async Task GeminiOltsRunsALossTestOnTheDevice()
        {
            // GeminiDevice builds one protocol chain for the whole process: this is the only test that creates a GeminiDevice.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Registration is skipped when the process-wide container already holds an IMessenger.
            if (!SimpleIoc.Default.IsRegistered<IMessenger>())
                SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);
            var pipe = Connect("10121", "10122", request =>
            {
                // Every reply echoes type and id, and the request type decides which payload is
                // added.
                var response = new GeminiResponse { type = request.type, messageId = request.message_id };
                if (request.type == MessageTypes.GetDeviceInformation)
                    response.info_response = new GeminiDeviceInfoResponse { firmware_version = "v1.0.A100" };
                if (request.type == MessageTypes.GetEngines)
                {
                    // Gives one engine, id 2, on the left port with wavelengths 1310 and 1550.
                    var device = new GeminiEngine { engine_id = 2, port = (int)PhysicalPorts.Left, comm_wavelength = 1550 };
                    device.wavelengths.AddRange(new[] { 1310, 1550 });
                    response.engine_response = new GeminiEnginesResponse();
                    response.engine_response.engines.Add(device);
                }
                if (request.type == MessageTypes.PerformOltsTest)
                {
                    // Power in hundredths of dBm: -13.10 at 1310 nm, -15.50 at 1550 nm.
                    response.olts_response = new GeminiOltsTestResponse();
                    response.olts_response.wavelengths.AddRange(request.olts_request.wavelengths);
                    // The power for each wavelength is its negative, for example -1310 for 1310.
                    response.olts_response.power_results_m_to_r.AddRange(request.olts_request.wavelengths.Select(w => -w));
                }
                return response;
            });

            var olts = new GeminiOlts(pipe);
            // GetEnginesAsync must yield exactly the one engine the device listed.
            var engine = Assert.Single(await olts.GetEnginesAsync(new CancellationTokenSource()));
            // The error callback rethrows, so any failure in reading the wavelengths ends the
            // test.
            olts.GetWavelengths(engine, (wavelengths, e) => { }, e => throw e);
            // There is one loss reference per engine wavelength, keyed for open-air and
            // main-to-remote, each at -5.0 dBm.
            var lossRefs = engine.Wavelengths.ToDictionary(w => GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, TestDirections.MainToRemote, w),
                w => new PowerTestData { PowerMeasurement = -5.0 });
            var results = await olts.PerformTestsAsync(engine, TestTypes.Olts, TestDirections.MainToRemote, new List<double> { 1.468, 1.468 },
                engine.Wavelengths, OPMType.OpenAir, lossRefs, new Dictionary<string, LengthTestData>(), null, null, new CancellationTokenSource());

            // The engine's ID comes from the device's engine_id of 2.
            Assert.Equal(2, engine.ID);
            // The loss is the reference minus the measurement: -5.0 - (-13.10) = 8.1 and -5.0 -
            // (-15.50) = 10.5. Rounding to six places removes floating-point noise.
            Assert.Equal(new[] { 8.1, 10.5 }, results.Cast<LossTestData>().Select(l => Math.Round(l.LossMeasurement, 6)));
        }

        /// <summary>
        /// Runs inside an IsolatedScenario, as GeminiDevice builds one protocol chain for the whole process: an MPO tester
        /// on the emulated switch (channels 0 to 11) is asked to set channel 12. Returns which of its callbacks ran.
        /// </summary>
        public static Dictionary<string, string> MpoTesterSetsChannel12()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // Registers without checking first, unlike the in-process test above, since it runs
            // inside IsolatedScenario.
            SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);
            // The device never replies, so any callback comes from the tester and its switch
            // alone.
            var tester = new GeminiMpoTesterEventDriven(Connect("10151", "10152", request => null), new EmulatedMPOSwitch());
            var called = new TaskCompletionSource<string>();
            // Whichever callback runs first is recorded, and later ones do nothing.
            tester.SetChannel(12, channel => called.TrySetResult("success"), e => called.TrySetResult("error"));
            // Waits up to five seconds and reports "none" if neither callback ran.
            return new Dictionary<string, string> { { "callback", called.Task.Wait(5000) ? called.Task.Result : "none" } };
        }

        [Fact]
        public void MpoChannelTheSwitchCannotSetIsReportedAsAnError()
        {
            // IsolatedScenario.Run calls the named static method and returns its dictionary, and
            // the error callback must have run.
            Assert.Equal("error", Gemini.Tests.Instrument.IsolatedScenario.Run(typeof(ProtocolTests), nameof(MpoTesterSetsChannel12))["callback"]);
        }

        /// <summary>
        /// Runs inside an IsolatedScenario, as above: an MPO tester on the emulated switch follows the main unit as the
        /// remote, and the device passes on the main unit's "channel:12". Returns whether the error listener heard of it.
        /// </summary>
        public static Dictionary<string, string> RemoteMpoTesterGetsChannel12()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);
            // Builds the link by hand, not with Connect, because the device side here pushes an
            // event and sends no replies.
            var (appRouter, deviceRouter) = PairedDataLink.JoinRouters("10161", "10162");
            var service = deviceRouter.CreateServicePipe(20);
            var tester = new GeminiMpoTesterEventDriven(appRouter.CreateClientPipe("10162", 20), new EmulatedMPOSwitch());
            var error = new TaskCompletionSource<bool>();
            // Only the error callback records anything, and the others are empty.
            tester.PerformRemoteTest(new OLTSEngine(1), MPOPolarity.MethodA, () => { }, progress => { }, e => error.TrySetResult(true));
            var stream = new MemoryStream();
            // A protobuf GeminiEvents of type ReceivedMessage carries the main unit's text
            // "channel:12".
            Serializer.Serialize(stream, new GeminiEvents { type = EventTypes.ReceivedMessage, message_received = "channel:12" });
            // The event is pushed to the app's address "10161" under the name
            // "gemini.received.message".
            service.WriteEvent("10161", "gemini.received.message", stream.ToArray());
            // Wait returns false after five seconds without an error, so the value is "True" or
            // "False".
            return new Dictionary<string, string> { { "error", error.Task.Wait(5000).ToString() } };
        }

        [Fact]
        public void RemoteMpoChannelTheSwitchCannotSetIsReportedAsAnError()
        {
            Assert.Equal("True", Gemini.Tests.Instrument.IsolatedScenario.Run(typeof(ProtocolTests), nameof(RemoteMpoTesterGetsChannel12))["error"]);
        }

        [Fact]
        public void ErrorCodesMapToTheirExceptions()
        {
            // NoError gives no exception, not an exception object.
            Assert.Null(GeminiErrors.GetException((int)GeminiErrorCodes.NoError));
            Assert.IsType<LinkNotEstablishedException>(GeminiErrors.GetException((int)GeminiErrorCodes.LinkNotEstablished));
            Assert.IsAssignableFrom<GeminiHardwareException>(GeminiErrors.GetException((int)GeminiErrorCodes.StartOltsTestNotLinked));
            // Code 999 gives an UnknownErrorException whose message includes the code.
            Assert.Contains("999", Assert.IsType<UnknownErrorException>(GeminiErrors.GetException(999)).Message);
        }

        [Fact]
        public void ParserScalesPowerAndLengthAndAppliesReferences()
        {
            // TestType combines Olts and Length, so the results hold a loss entry followed by a
            // length entry.
            var engine = new OLTSEngine(0) { Port = PhysicalPorts.Left };
            var parameters = new OltsTestParameters
            {
                Engine = engine, TestType = TestTypes.Olts | TestTypes.Length, Direction = TestDirections.MainToRemote,
                OpmType = OPMType.OpenAir, ApplyReferences = true,
                LossReferences = new Dictionary<string, PowerTestData>
                {
                    [GeminiReferenceUtility.MakeOltsRefKey(engine, OPMType.OpenAir, TestDirections.MainToRemote, 1310)] = new PowerTestData { PowerMeasurement = -3.0 }
                },
                LengthReferences = new Dictionary<string, LengthTestData>()
            };
            // A raw length of 4002 parses to 1000.5, a quarter of it.
            var response = new GeminiOltsTestResponse { length_raw = 4002 };
            response.wavelengths.Add(1310);
            // A power of -1250 hundredths is -12.5 dBm, and the -3.0 reference gives a loss of
            // -3.0 - (-12.5) = 9.5.
            response.power_results_m_to_r.Add(-1250);

            var results = GeminiResultsParser.GetOltsTestData(response, parameters);

            var loss = Assert.IsType<LossTestData>(results[0]);
            Assert.Equal(-12.5, loss.PowerMeasurement);
            Assert.Equal(9.5, loss.LossMeasurement);
            Assert.Equal(1000.5, Assert.IsType<LengthTestData>(results[1]).MeasuredLength);

            // Bidirectional also reads remote-to-main power, and the references hold only a
            // main-to-remote key, so the parser throws ReferenceNotFoundException.
            parameters.Direction = TestDirections.Bidirectional;
            response.power_results_r_to_m.Add(-1300);
            Assert.Throws<ReferenceNotFoundException>(() => GeminiResultsParser.GetOltsTestData(response, parameters));
        }
    }
}

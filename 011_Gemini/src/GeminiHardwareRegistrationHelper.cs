/*
 * Registers builder functions with a foundation interface service, so it can turn a discovered
 * pipe into a device object for each single interface. It also registers one composite MPO tester
 * that the service assembles from an OLTS and an MPO switch.
 */
namespace Gemini
{
    using System.Collections.Generic;

    using Gemini.Olts;

    using LANLADOR.Foundation.Common;

    public static class GeminiHardwareRegistrationHelper
    {      
        public static void RegisterHardware(IFoundationInterfaceService service)
        {
            #region left over from registration service             
            // The generic type matches the id on these two lines: the IOLS id builds
            // GeminiOLS registered as IOLS, and the IOPM id builds GeminiOPM registered as
            // IOPM.
            service.Register<IOLS>(GeminiDevices.IOLS, (id, pipe) => { return new GeminiOLS(pipe); });
            service.Register<IOPM>(GeminiDevices.IOPM, (id, pipe) => { return new GeminiOPM(pipe); });
            service.Register<IOLTS>(GeminiDevices.IOLTS, (id, pipe) => { return new GeminiOlts(pipe); });
            service.Register<IMPOSwitch>(GeminiDevices.IMPOSwitch, (id, pipe) => { return new FODMPOSwitch(pipe); });            

            // The composite is declared over the OLTS and switch ids. Its builder searches the
            // objects already active, so it returns null unless a switch exists and the OLTS is
            // specifically a GeminiOlts.
            service.RegisterComplex<IMPO>(
            new List<string> { GeminiDevices.IOLTS, GeminiDevices.IMPOSwitch },
            complex =>
            {
                var mpoSwitch = complex.ActiveObjects.Find(x => x is IMPOSwitch) as IMPOSwitch;
                var olts = complex.ActiveObjects.Find(x => x is GeminiOlts) as GeminiOlts;

                if (mpoSwitch != null && olts != null)
                {
                    // The tester is built on the existing OLTS object's Pipe together with the
                    // found switch.
                    return new GeminiMpoTesterEventDriven(olts.Pipe, mpoSwitch);
                }

                return null;
            });
            #endregion
        }
    }
}

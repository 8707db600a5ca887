/*
 * Finds and hands out the OLTS and MPO devices, either as a Task or through callbacks. Discover
 * takes an emulation flag and a listener, optionally with a RogueDevice, and the Connected flags
 * report which devices are present.
 */
using System;
using System.Threading.Tasks;
using Gemini.Shared;

namespace Gemini.Devices
{
    public interface IDeviceManager
    {
        Task<OLTSDevice> OltsDevice(bool useCache = true);
        bool MpoDeviceConnected { get; }
        Task<MPODevice> MpoDevice();
        void OltsDevice(Action<OLTSDevice> ready, Action<Exception> error, bool useCache = true);
        void MpoDevice(Action<MPODevice> ready);
        void Discover(bool emulationMode, Action listener);
        void Discover(bool emulationMode, Action listener, RogueDevice rogueDevice);

        bool OltsDeviceConnected { get; }

        bool RogueConnected { get; }

        Task InitOltsDevice();
    }
}

/*
 * Declares the event through which the OLTS part reports MPO switch interface creation (true) or
 * removal (false).
 */
using Android.Bluetooth;
using System;
using Gemini.Devices;
using Gemini.Models;
using Gemini.Olts;
using Gemini.Shared;


namespace Gemini.Services
{
    public partial class RogueDeviceSupportService : IRogueDeviceSupportService
    {
        public event EventHandler<bool> MPODeviceConnectionChanged;
    }
}

/*
 * Emulates a switch with channels 0 to 11 by holding the current channel in memory, starting at 0.
 * GetChannel reports that channel, and SetChannel checks, stores and reports the new one, each
 * calling back synchronously on the caller's thread.
 */
using System;

namespace Gemini.Olts
{
    /// <summary>
    /// Class to make it easier to test PersistentIDs over OLTSEngine
    /// </summary>
    public class EmulatedMPOSwitch : IMPOSwitch
    {
        int _currentChannel;


        public EmulatedMPOSwitch()
        {
            _currentChannel = 0;
        }

        public void SetChannelChangedListener(OnChannelChangedListener callback)
        {
        }

        public void GetChannel(OnChannelChangedListener callback, OnErrorListener error)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }
            callback.Invoke(_currentChannel);
        }

        public void SetChannel(int channel, OnChannelChangedListener callback, OnErrorListener error)
        {
            // Twelve channels are accepted: 0 and 11 pass, while -1 or 12 throw ArgumentException
            // and leave the current channel unchanged.
            if ((channel < 0) || (channel > 11))
            {
                throw new ArgumentException("channel is not valid", "channel");
            }
            _currentChannel = channel;
            callback.Invoke(_currentChannel);
        }

        public void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false)
        {
            // Reports fixed device details right away, and the date is DateTime.Today at each
            // call.
            callback.Invoke(new DeviceInformation($"", $"", $"", DateTime.Today, "EmulatedMPOSwitch", "0.0.0.1", "UNKNOWN", "UNKNOWN"));
        }
    }
}

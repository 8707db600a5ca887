/*
 * Switch contract: get or set the current channel, register a standing channel-changed listener,
 * and query device information with optional caching.
 */
namespace Gemini.Olts
{
    public interface IMPOSwitch
    {
        #region Switching

        void SetChannelChangedListener(OnChannelChangedListener callback);

        void GetChannel(OnChannelChangedListener callback, OnErrorListener error);

        void SetChannel(int channel, OnChannelChangedListener callback, OnErrorListener error);

        #endregion

        void GetDeviceInformation(OnDeviceInformationReceived callback, OnErrorListener exceptionCallback, bool useCache = false);
    }
}

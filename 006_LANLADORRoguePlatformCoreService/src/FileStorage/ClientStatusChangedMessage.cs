namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
    /// <summary>
    /// Broadcast when the file storage client becomes ready or stops being ready.
    /// </summary>
    public class ClientStatusChangedMessage
    {
        public bool IsReady { get; private set; }

        internal ClientStatusChangedMessage(bool isReady)
        {
            IsReady = isReady;
        }
    }
}

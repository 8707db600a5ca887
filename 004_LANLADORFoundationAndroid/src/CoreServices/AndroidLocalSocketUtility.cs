using System.Net.Sockets;
using LANLADOR.Foundation.Common;

namespace LANLADOR.RoguePlatform.CoreServices.Android
{
    /// <summary>
    /// Local sockets for apps running on the carrier itself: a stream socket in the abstract
    /// namespace, as Android's LocalSocket uses by default.
    /// </summary>
    public class AndroidLocalSocketUtility : ILocalSocketUtility
    {
        public FoundationPlatforms SupportedPlatform
        {
            get { return FoundationPlatforms.Foundation; }
        }

        public ILocalSocket CreateSocket()
        {
            return new AndroidLocalSocket();
        }
    }

    public class AndroidLocalSocket : ILocalSocket
    {
        public AndroidLocalSocket()
        {
            Socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        }

        public Socket Socket { get; private set; }

        public bool IsConnected
        {
            get { return Socket.Connected; }
        }

        public void Connect(string name)
        {
            Socket.Connect(new UnixDomainSocketEndPoint("\0" + name));
        }

        public bool Close()
        {
            Socket.Close();
            return true;
        }
    }
}

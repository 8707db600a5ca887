/*
 * Message that describes connection status: the texts and colours to show when connected and when
 * disconnected, plus an optional connected state. The field initialisers supply translated texts,
 * a lime connect colour and a red disconnect colour. Only the parameterless constructor keeps
 * these defaults, because every other constructor goes through the five-argument one, which
 * assigns all five properties from its arguments, nulls included. Every property has a public
 * setter, so any holder of a message can change it after it is created.
 */
using GalaSoft.MvvmLight.Messaging;
using LANLADOR.AppShell.Kernel;
using Xamarin.Forms;

namespace LANLADOR.AppShell.Views.XamarinForms.Messages
{
    public class MitetoConnectivityMessage : MessageBase
    {
        /// <summary>
        /// Static, so every instance starts from the same shared default colours.
        /// </summary>
        private static readonly Color _brightLime = Color.FromHex("#4eff00");
        private static readonly Color _defaultConnectColor = _brightLime;
        private static readonly Color _defaultDisconnectColor = Color.Red;
        private string _mitetoConnectedText = Kernel.AppCore.Resources.Translations.Text_Connected;
        private string _mitetoDisconnectedText = Kernel.AppCore.Resources.Translations.Text_NotConnected;
        /// <summary>
        /// Nullable so the message can carry null in place of a colour.
        /// </summary>
        private Color? _connectColor = _defaultConnectColor;
        private Color? _disconnectColor = _defaultDisconnectColor;

        public MitetoConnectivityMessage()
        {
        }

        public MitetoConnectivityMessage(string mitetoConnectedText, string mitetoDisconnectedText,
            Color? connectColor, Color? disconnectColor, bool? mitetoConnectedState)
        {
            MitetoConnectedText = mitetoConnectedText;
            MitetoDisconnectedText = mitetoDisconnectedText;
            ConnectColor = connectColor;
            DisconnectColor = disconnectColor;
            // Null here means no state was given, and the parameterless constructor also leaves it
            // null.
            MitetoConnectedState = mitetoConnectedState;
        }

        /// <summary>
        /// Only the texts; colours and state are left null, so receivers keep theirs.
        /// </summary>
        public MitetoConnectivityMessage(string mitetoConnectedText, string mitetoDisconnectedText)
            : this(mitetoConnectedText, mitetoDisconnectedText, null, null, null)
        {
        }

        /// <summary>
        /// Only the logged-in state; texts and colours are left null, so receivers keep theirs.
        /// </summary>
        public MitetoConnectivityMessage(bool? isLoggedIn)
            : this(null, null, null, null, isLoggedIn)
        {
        }

        public string MitetoConnectedText
        {
            get { return _mitetoConnectedText; }
            set { _mitetoConnectedText = value; }
        }

        public string MitetoDisconnectedText
        {
            get { return _mitetoDisconnectedText; }
            set { _mitetoDisconnectedText = value; }
        }

        public Color? ConnectColor
        {
            get { return _connectColor; }
            set { _connectColor = value; }
        }

        public Color? DisconnectColor
        {
            get { return _disconnectColor; }
            set { _disconnectColor = value; }
        }

        public bool? MitetoConnectedState { get; set; }
    }
}

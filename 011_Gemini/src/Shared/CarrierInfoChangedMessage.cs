/*
 * Messenger payload wrapping a CarrierInformation reference, stored as passed without copying.
 */
using LANLADOR.Foundation.Common;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
    public class CarrierInfoChangedMessage : MessageBase
    {
        public CarrierInformation CarrierInformation { get; private set; }

        /// <summary>
        /// Leaves CarrierInformation null, so handlers must allow for that.
        /// </summary>
        public CarrierInfoChangedMessage()
        {

        }

        public CarrierInfoChangedMessage(CarrierInformation info)
        {
            CarrierInformation = info;
        }
    }
}

/*
 * Message with a flag saying whether a rogue carrier is connected, plus an optional collection of
 * rogue carrier details that stays null when the caller leaves it out.
 */
using System.Collections.ObjectModel;
using LANLADOR.Components.UI.AppShell.Framework.Models;
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Views.XamarinForms.Messages
{
    public class RogueCarrierConnectedMessage : MessageBase
    {
        public RogueCarrierConnectedMessage(bool isRogueCarrierConnectedMessage, ObservableCollection<RogueCarrierInformation> rogueCarrierInfo = null)
        {
            IsRogueCarrierConnectedMessage = isRogueCarrierConnectedMessage;
            RogueCarrierInfo = rogueCarrierInfo;
        }
        public bool IsRogueCarrierConnectedMessage { get; }
        public ObservableCollection<RogueCarrierInformation> RogueCarrierInfo { get; }
    }
}

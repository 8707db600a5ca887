/*
 * Messenger payload announcing a finished upgrade. The completion time is fixed at construction,
 * while UserDataLossRisk defaults to false and stays publicly settable.
 */
using GalaSoft.MvvmLight.Messaging;
using System;

namespace Gemini.Shared
{
    public class AppUpgradeCompleteMessage : MessageBase
    {
        public DateTime UpgradeCompleteTime { get; private set; }

        public AppUpgradeCompleteMessage(DateTime upgradeCompleteTime, bool userDataLossRisk = false)
        {
            UpgradeCompleteTime = upgradeCompleteTime;
            UserDataLossRisk = userDataLossRisk;
        }

        public bool UserDataLossRisk { get; set; }
    }
}

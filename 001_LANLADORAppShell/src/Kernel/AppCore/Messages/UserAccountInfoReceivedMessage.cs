/*
 * MVVM Light message that carries a user name, an organization name and a logged-in flag.
 */
using GalaSoft.MvvmLight.Messaging;

namespace LANLADOR.AppShell.Kernel.AppCore.Messages
{
    public class UserAccountInfoReceivedMessage : MessageBase
    {
        public UserAccountInfoReceivedMessage()
        {
        }

        public UserAccountInfoReceivedMessage(string userName, string orgName)
        {
            UserName = userName;
            OrgName = orgName;
        }

        /// <summary>
        /// Chains to the two-argument constructor to set the names and then sets IsLoggedIn; the
        /// other two constructors leave IsLoggedIn false.
        /// </summary>
        public UserAccountInfoReceivedMessage(string userName, string orgName, bool isLoggedIn) : this(userName, orgName)
        {
            IsLoggedIn = isLoggedIn;
        }

        public string UserName { get; set; }

        public string OrgName { get; set; }

        public bool IsLoggedIn { get; set; }
    }
}

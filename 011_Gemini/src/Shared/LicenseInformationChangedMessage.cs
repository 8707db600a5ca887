/*
 * Messenger payload carrying the license level in effect. The parameterless constructor leaves
 * LicenseLevel at the enum's default value.
 */
using Gemini.Shared.Licensing;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Shared
{
	public class LicenseInformationChangedMessage : MessageBase
    {
        public LicenseInformationChangedMessage()
        {
        }

		public LicenseInformationChangedMessage(Licenses licenseLevel)
        {
            LicenseLevel = licenseLevel;
        }

		public Licenses LicenseLevel
        {
            get;
            private set;
        }
    }
}

/*
 * Applies license levels to the security manager. Each LicenseInformationChangedMessage from the
 * messenger, or a direct ProcessLicense call, clears the ACL and then grants the permission set
 * for that level. Basic maps to OltsAppPermissionSet and Full to CertificationAppPermissionSet.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Shared.Logger;
using Gemini.Shared.Security;

namespace Gemini.Shared.Licensing
{
    public class LicensingManager
    {
        private readonly IGeminiLogger _logger;
        private readonly ISecurityManager _securityManager;

        public LicensingManager(ISecurityManager securityManager, ILoggerFactory factory, IMessenger messenger)
        {
            _securityManager = securityManager;
            _logger = factory.CreateDefaultLogger();
            // The handler runs ProcessLicense with the message's LicenseLevel, so broadcasting the
            // message is enough to change permissions.
            messenger.Register<LicenseInformationChangedMessage>(this, message => ProcessLicense(message.LicenseLevel));
        }

        public void ProcessLicense(Licenses licenseKey)
        {
            switch (licenseKey)
            {
                case Licenses.Basic:
                IssueOltsPermissions();
                break;
                case Licenses.Full:
                IssueCertPermissions();
                break;
                default:
                // Any other value throws before ResetAcl, leaving current permissions unchanged.
                throw new ArgumentOutOfRangeException(nameof(licenseKey), licenseKey, null);
            }
        }

        private void IssueOltsPermissions()
        {
            _logger.Info("Processing Basic License.");
            // Resetting before Grant means a switch from Full to Basic drops certification
            // permissions instead of adding to them. OltsAppPermissionSet adds no entries, so
            // after Basic the ACL is empty.
            _securityManager.ResetAcl();
            _securityManager.Grant(new OltsAppPermissionSet());
        }

        private void IssueCertPermissions()
        {
            _logger.Info("Processing Full License.");
            _securityManager.ResetAcl();
            _securityManager.Grant(new CertificationAppPermissionSet());
        }
    }
}

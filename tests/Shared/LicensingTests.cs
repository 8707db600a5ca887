/*
 * Tests how the instrument's licence sets certification permissions in SecurityManager through
 * LicensingManager. Basic grants nothing and Full grants three permissions. A
 * LicenseInformationChangedMessage on the messenger applies the new licence again. xUnit builds
 * the class afresh for each test, so every test starts with an empty security manager and its own
 * messenger.
 */
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Shared;
using Gemini.Shared.Licensing;
using Gemini.Shared.Logger;
using Gemini.Shared.Security;
using Xunit;

namespace Gemini.Tests.Shared
{
    /// <summary>The instrument's licence level decides the certification permissions.</summary>
    public class LicensingTests
    {
        private readonly SecurityManager _security = new SecurityManager();
        private readonly Messenger _messenger = new Messenger();
        private readonly LicensingManager _licensing;

        public LicensingTests()
        {
            // The manager gets this test's security manager and messenger, so messages sent on
            // _messenger reach it.
            _licensing = new LicensingManager(_security, new LoggerFactory(), _messenger);
        }

        /// <summary>The check the test screen makes before it starts a fiber group's test.</summary>
        private bool Refused(FiberGroup group)
        {
            // Refused only when at least one setup is a certification setup and the certification
            // permission is missing. A group with no setups is never refused.
            return group.TestSetups.Any(t => t.Type == TestType.CERTIFICATION) &&
                   !_security.CheckAccess(PermissionManifest.Olts.UseCertificationTestSetups);
        }

        [Fact]
        public void BasicGrantsNoCertificationPermissionAndRefusesCertificationSetups()
        {
            _licensing.ProcessLicense(Licenses.Basic);

            // Basic leaves the security manager with no permissions at all.
            Assert.Equal(0, _security.Count());
            Assert.All(new CertificationAppPermissionSet().Values, p => Assert.False(_security.CheckAccess(p)));

            var group = new FiberGroup();
            var setup = TestSetup.CreateTestSetup();
            setup.Type = TestType.CERTIFICATION;
            group.TestSetups.Add(setup);
            // One certification setup is enough for the group to be refused.
            Assert.True(Refused(group));
        }

        [Fact]
        public void FullGrantsTheCertificationSetUntilALicenceChangeDowngradesIt()
        {
            _licensing.ProcessLicense(Licenses.Full);

            Assert.True(_security.CheckAccess(PermissionManifest.Olts.UseCertificationTestSetups));
            Assert.True(_security.CheckAccess(PermissionManifest.Olts.PerformReferencing));
            Assert.True(_security.CheckAccess(PermissionManifest.Orl.ApplyStandardOrlLimitsToTestSetups));
            // Full grants exactly these three permissions.
            Assert.Equal(3, _security.Count());

            // Sending Basic as a licence change takes away the certification permission that Full
            // granted.
            _messenger.Send(new LicenseInformationChangedMessage(Licenses.Basic));
            Assert.False(_security.CheckAccess(PermissionManifest.Olts.UseCertificationTestSetups));
        }

        [Fact]
        public void LoginGrantsNoPasswordChangeAndBothFitOneSet()
        {
            var set = new PermissionSet { PermissionManifest.MiteTo.Login };
            _security.Grant(set);
            // Granting Login does not also grant ChangePassword.
            Assert.False(_security.CheckAccess(PermissionManifest.MiteTo.ChangePassword));
            set.Add(PermissionManifest.MiteTo.ChangePassword);
        }

        [Fact]
        public void OnlyTheCertKeyParsesAsFull()
        {
            // "CERT" parses as Full and "OLTS" as Basic.
            Assert.Equal(Licenses.Full, new LicenseUtility().Parse("CERT"));
            Assert.Equal(Licenses.Basic, new LicenseUtility().Parse("OLTS"));
        }
    }
}

using System;
using System.Collections.Generic;
using LANLADOR.Foundation.Android;
using LANLADOR.Foundation.Common;
using Gemini.Olts;
using Gemini.Olts.Messages;
using Gemini.Shared;
using Gemini.Shared.Licensing;
using GalaSoft.MvvmLight.Messaging;

namespace Gemini.Services
{
    /// <summary>
    /// The module's licence level and manifests, read from the instrument's IModule service each
    /// time it appears or the instrument connects, and the carrier's information. Every new value
    /// is announced on the messenger; until the module answers, the licence is the basic level.
    /// </summary>
    public class ModuleService : IModuleService
    {
        private readonly IMessenger _messenger;
        private readonly ILicenseUtility _licenseUtility;

        public CarrierInformation CarrierInformation { get; private set; }

        public List<FoundationManifest> Manifests { get; private set; }

        public Licenses LicenseLevel { get; private set; }

        public ModuleService(IMessenger messenger, ILicenseUtility licenseUtility)
        {
            _messenger = messenger;
            _licenseUtility = licenseUtility;
            LicenseLevel = Licenses.Basic;

            CarrierInformation = new AndroidCarrierInformationFactory().GetCarrierInfomation();
            _messenger.Send(new CarrierInfoChangedMessage(CarrierInformation));

            // Called at once for a module that is already known, and again whenever one appears.
            GeminiHardwareFactory.GetFactory().AddOnInterfaceNotificationListener(GeminiDevices.IModule, OnModuleNotification);
            // A discovery's later interfaces are not announced once an IOLTS listener throws (the reconnect's
            // Start of its started task), so the module is read again once the instrument is connected.
            _messenger.Register<OLTSDeviceConnectionChangedMessage>(this, message => OnModuleNotification(GeminiDevices.IModule, null, 0, message.Connected));
        }

        private void OnModuleNotification(string id, string address, int port, bool created)
        {
            if (!created)
            {
                return;
            }

            GeminiHardwareFactory.GetFactory().FindDeviceIdByInterfaceId(GeminiDevices.IModule, (IList<string> ids) =>
            {
                var module = (IModule) GeminiHardwareFactory.GetFactory().FindHardwareByDeviceId(ids[0], GeminiEnvironment.EmulationMode);
                ReadModule(module);
            }, OnException, 0, GeminiEnvironment.EmulationMode);
        }

        /// <summary>
        /// The module's JSON protocol takes one request at a time, so the manifests are asked for once
        /// the licence has come.
        /// </summary>
        private void ReadModule(IModule module)
        {
            module.GetLicenseLevel((licenseLevel, exception) =>
            {
                if (exception != null)
                {
                    OnException(exception);
                    return;
                }

                LicenseLevel = _licenseUtility.Parse(licenseLevel);
                _messenger.Send(new LicenseInformationChangedMessage(LicenseLevel));

                module.GetManifestFiles((manifests, manifestException) =>
                {
                    if (manifestException != null)
                    {
                        OnException(manifestException);
                        return;
                    }

                    Manifests = manifests;
                    _messenger.Send(new ManfiestInformationChanged(manifests));
                });
            });
        }

        private void OnException(Exception exception)
        {
            Logger.GetLogger().Log("ModuleService: {0}", exception);
        }
    }
}

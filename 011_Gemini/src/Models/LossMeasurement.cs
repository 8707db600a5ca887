using Gemini.Models.Constants;
using Gemini.Shared;
using System;
using System.Linq;

namespace Gemini.Models
{
    /// <summary>
    /// Loss at one wavelength in both directions, with when and in which timezone it was taken.
    /// </summary>
    public class LossMeasurement
    {
        private IGuardBandingService _guardBand;
        private IGuardBandingService GuardBandingService
        {
            get
            {
                // Resolved on first use so instances made by the private parameterless constructor
                // still get a guard banding service.
                if (_guardBand == null)
                    _guardBand = CommonServiceLocator.ServiceLocator.Current.GetInstance<IGuardBandingService>();
                return _guardBand;
            }
        }

        /// <summary>
        /// Wavelength this test was conducted at in nanometers
        /// </summary>
        public long Wavelength { get; set; }

        /// <summary>
        /// Measurement of loss coming from the main unit, traveling to the remote unit. 
        /// Value is rounded to two decimals, and always positive.
        /// </summary>
        public Double MainToRemoteLoss { get; set; }

        /// <summary>
        /// Measurement of loss coming from the remote unit, traveling to the main unit. 
        /// Value is rounded to two decimals, and always positive.
        /// </summary>
        public Double RemoteToMainLoss { get; set; }

        /// <summary>
        /// The time at which this TestResult was performed.
        /// </summary>
        public long Timestamp { get; set; }

        /// <summary>
        /// The current timezone where the test was performed as IANA id.
        /// </summary>
        public string Timezone { get; set; }

        /// <summary>
        /// Left empty for deserialization; the properties are filled by setters, and the guard
        /// banding service is found later through the locator.
        /// </summary>
        private LossMeasurement() { }

        public LossMeasurement(long wavelength, double mainToRemoteLoss, double remoteToMainLoss)
            : this(wavelength, mainToRemoteLoss, remoteToMainLoss,
                DateTime.Now,
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IGuardBandingService>(),
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>()) { }

        public LossMeasurement(long wavelength, double mainToRemoteLoss, double remoteToMainLoss, DateTime timestamp)
            : this(wavelength, mainToRemoteLoss, remoteToMainLoss, timestamp,
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IGuardBandingService>(),
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>())
        { }

        private LossMeasurement(long wavelength, double mainToRemoteLoss, double remoteToMainLoss,
                                DateTime timestamp, IGuardBandingService guardBand, ITimezoneService timezoneService)
        {
            _guardBand = guardBand;
            Wavelength = wavelength;
            MainToRemoteLoss = mainToRemoteLoss;
            RemoteToMainLoss = remoteToMainLoss;
            Timestamp = Providers.Timestamp.TimestampFromDate(timestamp);
            Timezone = timezoneService.GetLocalTimezone();
        }

        public bool IsMainPassingGuardBand(TestMethod tm)
        {
            // Guard banding is checked against the test method, not against any limit threshold.
            return GuardBandingService.Passes(MainToRemoteLoss, tm);
        }

        public bool IsRemotePassingGuardBand(TestMethod tm)
        {
            return GuardBandingService.Passes(RemoteToMainLoss, tm);
        }
    }
}

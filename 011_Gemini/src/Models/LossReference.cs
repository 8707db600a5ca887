using Gemini.Shared;
using System;
using System.Linq;

namespace Gemini.Models
{
    /// <summary>
    /// A reference loss reading at one wavelength, with the measured length and the reference
    /// method.
    /// </summary>
    public class LossReference
    {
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
        /// The measured fiber length in meters
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// The current timezone where the test was performed as IANA id.
        /// </summary>
        public string Timezone { get; set; }

        /// <summary>
        /// Reference method as string.
        /// </summary>
        public string ReferenceMethod { get; set; }

        private LossReference() { }

        public LossReference(long wavelength, double mainToRemoteLoss, double remoteToMainLoss,double length)
            : this(wavelength, mainToRemoteLoss, remoteToMainLoss, length,
                DateTime.Now,
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>()) { }

        public LossReference(long wavelength, double mainToRemoteLoss, double remoteToMainLoss, double length, DateTime timestamp)
            : this(wavelength, mainToRemoteLoss, remoteToMainLoss, length, timestamp,
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>())
        { }

        private LossReference(long wavelength, double mainToRemoteLoss, double remoteToMainLoss, double length,
                                DateTime timestamp, ITimezoneService timezoneService)
        {
            Wavelength = wavelength;
            MainToRemoteLoss = mainToRemoteLoss;
            RemoteToMainLoss = remoteToMainLoss;
            Timestamp = Providers.Timestamp.TimestampFromDate(timestamp);
            Length = length;
            // The timezone is always the device's local one at construction, even when an older
            // timestamp is passed.
            Timezone = timezoneService.GetLocalTimezone();
            // The reference method starts empty and is set afterwards through the property.
            ReferenceMethod = "";
        }
    }
}

/*
 * Stores the accepted ORL loss range for one wavelength, as a minimum and a maximum for each
 * direction, together with the time it was recorded and the local timezone. Its constructors chain
 * in the same way as those of ORLLossMeasurement. The shortest form uses DateTime.Now, the middle
 * form resolves ITimezoneService from the service locator, and the fullest form converts the time
 * through Providers.Timestamp. ReferenceData.LastUpdated takes the latest of these Timestamp
 * values.
 */
using System;
using Gemini.Shared;
using Gemini.Providers;

namespace Gemini.Models
{
    public class ORLLossReference
    {
        public long Wavelength { get; set; }

        public double MinMainToRemoteORLLoss { get; set; }
        public double MaxMainToRemoteORLLoss { get; set; }
        public double MinRemoteToMainORLLoss { get; set; }
        public double MaxRemoteToMainORLLoss { get; set; }

        public long Timestamp { get; set; }
        public string Timezone { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null unless assigned afterwards.
        /// </summary>
        public string ReferenceMethod { get; set; }

        /// <summary>
        /// Leaves all values at their defaults: zero bounds, zero Timestamp and null Timezone.
        /// </summary>
        public ORLLossReference()
        {
        }

        public ORLLossReference(long wavelength, double minMainToRemoteLoss, double maxMainToRemoteLoss, double minRemoteToMainLoss, double maxRemoteToMainLoss, DateTime timestamp, ITimezoneService timezoneService)
        {
            Wavelength = wavelength;
            MinMainToRemoteORLLoss = minMainToRemoteLoss;
            MaxMainToRemoteORLLoss = maxMainToRemoteLoss;
            MinRemoteToMainORLLoss = minRemoteToMainLoss;
            MaxRemoteToMainORLLoss = maxRemoteToMainLoss;
            Timestamp = Providers.Timestamp.TimestampFromDate(timestamp);
            Timezone = timezoneService.GetLocalTimezone();
        }

        public ORLLossReference(long wavelength, double minMainToRemoteLoss, double maxMainToRemoteLoss, double minRemoteToMainLoss, double maxRemoteToMainLoss, DateTime timestamp) :
            this(wavelength, minMainToRemoteLoss, maxMainToRemoteLoss, minRemoteToMainLoss, maxRemoteToMainLoss, timestamp, CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>())
        {
        }

        public ORLLossReference(long wavelength, double minMainToRemoteLoss, double maxMainToRemoteLoss, double minRemoteToMainLoss, double maxRemoteToMainLoss) :
            this(wavelength, minMainToRemoteLoss, maxMainToRemoteLoss, minRemoteToMainLoss, maxRemoteToMainLoss, DateTime.Now)
        {
        }
    }
}

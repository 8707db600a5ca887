/*
 * Holds one ORL loss reading per wavelength for both test directions, stamped with the time it was
 * taken and the local timezone name. The constructors chain downward. The three-value form uses
 * the current time, the next form resolves ITimezoneService from the service locator, and the
 * fullest form converts the DateTime through Providers.Timestamp and stores the timezone.
 */
using Gemini.Providers;
using Gemini.Shared;

namespace Gemini.Models
{
    public class ORLLossMeasurement
    {
        public long Wavelength { get; set; }
        public double MainToRemoteORLLoss { get; set; }
        public double RemoteToMainORLLoss { get; set; }
        public long Timestamp { get; set; }
        public string Timezone { get; set; }

        /// <summary>
        /// Leaves every property at its default, so Timezone is null and Timestamp is zero until
        /// assigned.
        /// </summary>
        public ORLLossMeasurement()
        {
        }

        public ORLLossMeasurement(long wavelength, double mainToRemoteLoss, double remoteToMainLoss, System.DateTime timestamp, ITimezoneService timezoneService)
        {
            this.Wavelength = wavelength;
            this.MainToRemoteORLLoss = mainToRemoteLoss;
            this.RemoteToMainORLLoss = remoteToMainLoss;
            this.Timestamp = Providers.Timestamp.TimestampFromDate(timestamp);
            this.Timezone = timezoneService.GetLocalTimezone();
        }

        public ORLLossMeasurement(long wavelength, double mainToRemoteLoss, double remoteToMainLoss, System.DateTime timestamp) :
            this(wavelength, mainToRemoteLoss, remoteToMainLoss, timestamp, CommonServiceLocator.ServiceLocator.Current.GetInstance<ITimezoneService>())
        {
        }

        public ORLLossMeasurement(long wavelength, double mainToRemoteLoss, double remoteToMainLoss) :
            this(wavelength, mainToRemoteLoss, remoteToMainLoss, System.DateTime.Now)
        {
        }

        public bool IsMainLossNegative()
        {
            // The check is strictly below zero, so a reading of exactly 0 is not negative.
            return this.MainToRemoteORLLoss < 0;
        }

        public bool IsRemoteLossNegative()
        {
            return this.RemoteToMainORLLoss < 0;
        }
    }
}

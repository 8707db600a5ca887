using System;

namespace Gemini.Olts
{
	/// <summary>
	/// This data type defines an OpticalPowerMeasurement (aka OPM)
	/// </summary>
    public class OPMTestData
    {
		/// <summary>
		/// Tolerance for spotting the double.MinValue sentinel in Reference.
		/// </summary>
		private const double EPSILON = 0.001;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Gemini.Olts.OPMTestData"/> class.
		/// </summary>
        public OPMTestData()
        {
            TimeStamp = System.DateTime.Now;
            // double.MinValue marks "no reference yet", so LossMeasurement returns the raw power
            // until a reference is set.
            Reference = double.MinValue;
        }

		/// <summary>
		/// Gets or sets the time stamp.
		/// </summary>
		/// <value>The time stamp.</value>
        public System.DateTime TimeStamp { get; set; }
			
		/// <summary>
		/// Identifies the tone returned in testing OLS ToneID or OLS/OPM CW tone tests.
		/// </summary>
		/// <value>The tone in Hz</value>
        public int? Tone { get; set; }

		/// <summary>
		/// Returns true unless the tone is zero.
		/// </summary>
		/// <value>just the negation of #Tone == 0</value>
        public bool IsReceivingTone
		{ 
			get
			{
				// A null Tone also counts as receiving, because null != 0 is true.
				return Tone != 0;
			}			
		}
				
		/// <summary>
		/// Gets or sets the power measurement.
		/// </summary>
		/// <value>The power measurement.</value>
        public double PowerMeasurement { get; set; }
		
		/// <summary>
		/// Gets or sets the power meter reference used to offset measurmenet 
		/// such that measurment return LOSS in dB not power.
		/// <see cref="LossMeasurement"/>
		/// </summary>
		/// <value>The reference.</value>
		public double Reference { get; set; }

		/// <summary>
		/// Gets  the power measurement, compensated with the reference
		/// to return a dB value (typically negative.
		/// </summary>
		/// <value>The loss measurement in DB</value>
		public double LossMeasurement
		{
			get{
                // With a reference set, loss is reference minus power, e.g. reference -5.0 and
                // power -8.5 give 3.5 dB; without one, the power in dBm passes through unchanged.
                return Math.Abs (Reference - double.MinValue) < EPSILON
                                    ? PowerMeasurement
                                    : -1 * (PowerMeasurement - Reference);
            } 
        }

		/// <summary>
		/// Gets or sets the wavelength.
		/// </summary>
		/// <value>The wavelength.</value>
        public double Wavelength { get; set; }

		/// <summary>
		/// Indicates whether this instance is wave identifier.
		/// </summary>
		/// <value><c>true</c> if this instance is wave identifier; otherwise, <c>false</c>.</value>
        public bool IsWaveId { get; set; }

		/// <summary>
		/// Gets or sets the test direction.
		/// </summary>
		/// <value>The test direction.</value>
        public TestDirections TestDirection { get; set; }

		/// <summary>
		/// Overriding ToString method for debugging.
		/// </summary>
		/// <returns>The string representation of the OPMTestData</returns>
        public override string ToString()
        {
            return string.Format("[OPMTestData: TimeStamp={0}, Tone={1}, IsReceivingTone={2}, PowerMeasurement={3}, Wavelength={4}, IsWaveId={5}, TestDirection={6}]", TimeStamp, Tone, IsReceivingTone, PowerMeasurement, Wavelength, IsWaveId, TestDirection);
        }
    }
}

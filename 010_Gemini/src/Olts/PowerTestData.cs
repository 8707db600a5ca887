namespace Gemini.Olts
{
	/// <summary>
	/// defines a data type for a Power test (Source and PowerMeter)
	/// </summary>
    public class PowerTestData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Gemini.Olts.PowerTestData"/> class.
        /// </summary>
        public PowerTestData()
        {
            TimeStamp = System.DateTime.Now;
        }

		/// <summary>
		/// Gets or sets the time stamp.
		/// </summary>
		/// <value>The time stamp.</value>
        public System.DateTime TimeStamp { get; set; }
        
        /// <summary>
        /// Gets or sets the power measurement.
        /// </summary>
        /// <value>The power measurement.</value>
        public double PowerMeasurement { get; set; }

		/// <summary>
		/// Gets or sets the wavelength.
		/// </summary>
		/// <value>The wavelength.</value>
        public double Wavelength { get; set; }

		/// <summary>
		/// Gets or sets the test direction.
		/// </summary>
		/// <value>The test direction.</value>
        public TestDirections TestDirection { get; set; }

		/// <summary>
		/// Gets or sets the type of the opm.
		/// </summary>
		/// <value>The type of the opm.</value>
        public OPMType OpmType { get; set; }

		/// <summary>
		/// Gets or sets the time zone.
		/// </summary>
		/// <value>The time zone.</value>
		public string TimeZone { get; set;}

		/// <summary>
		/// Overriding ToString method for debugging.
		/// </summary>
		/// <returns>The string representation of the PowerTestData</returns>
        public override string ToString()
        {
            return string.Format("[PowerTestData: TimeStamp={0}, PowerMeasurement={1}, Wavelength={2}, TestDirection={3}, OpmType={4}]", TimeStamp, PowerMeasurement, Wavelength, TestDirection, OpmType);
        }
    }
}

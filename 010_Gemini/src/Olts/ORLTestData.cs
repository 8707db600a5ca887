namespace Gemini.Olts
{
	/// <summary>
	/// data type to define an ORL decibal # measurement
	/// </summary>
    public class ORLTestData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Gemini.Olts.ORLTestData"/> class.
        /// </summary>
        public ORLTestData()
        {
            // Overwritten by BuildAsReferenceContainer with the caller's time.
            TimeStamp = System.DateTime.Now;
        }

        /// <summary>
        /// Builds the ORL test data as reference container for MPO test.
        /// </summary>
        /// <returns>The as reference container.</returns>
        /// <param name="isMinRef">If set to <c>true</c> is minimum ref.</param>
        /// <param name="powerMeasurement">Power measurement.</param>
        /// <param name="wavelength">Wavelength.</param>
        /// <param name="opmType">Opm type.</param>
        /// <param name="testDirections">Test directions.</param>
        /// <param name="timeStamp">Time stamp.</param>
        public static ORLTestData BuildAsReferenceContainer
            (
                bool isMinRef,
                double powerMeasurement,
                double wavelength, 
                OPMType opmType, 
                TestDirections testDirections, 
                System.DateTime timeStamp
        )
        {
            // Holds one reference only: the unused Min or Max field stays 0, and
            // OrlPowerMeasurement, NormalizedReturnLoss and IOR stay 0.
            var toReturn = new ORLTestData ();

            // The power reading goes into the minimum or the maximum reference slot, chosen by
            // isMinRef.
            if (isMinRef) toReturn.MinOrlReference = powerMeasurement;
            else toReturn.MaxOrlReference = powerMeasurement;

            toReturn.Wavelength = wavelength;
            toReturn.OpmType = opmType;
            toReturn.TestDirection = testDirections;
            // Replaces the construction time so the container carries the time of the reference
            // measurement.
            toReturn.TimeStamp = timeStamp;

            return toReturn;
        }

		/// <summary>
		/// Gets or sets the time stamp.
		/// The datetime stamp when this measurement was made.
		/// </summary>
		/// <value>The time stamp.</value>
        public System.DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the orl measurement.
        /// this value is the measured reflected power in dbm.
        /// </summary>
        /// <value>The orl measurement in dbm.</value>
        public double OrlPowerMeasurement { get; set; }

        /// <summary>
        /// The returned corrected for manual calibration ORL value with units in DBs.
        /// </summary>
        /// <value>The returned ORL value in dB.</value>
        public double NormalizedReturnLoss { get; set; }

		/// <summary>
		/// Gets or sets the minimum orl reference.
		/// </summary>
		/// <value>The minimum orl reference.</value>
        public double MinOrlReference { get; set; }

		/// <summary>
		/// Gets or sets the  maximum orl reference.
		/// </summary>
		/// <value>The  maximum orl reference.</value>
        public double MaxOrlReference { get; set; }

		/// <summary>
		/// Gets or sets the IOR.
		/// </summary>
		/// <value>The IOR.</value>
        public double IOR { get; set; }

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
		public string TimeZone { get; set; }

		/// <summary>
		/// Overriding ToString method for debugging.
		/// </summary>
		/// <returns>The string representation of the ORLTestData</returns>
        public override string ToString()
        {
            // References, OpmType and NormalizedReturnLoss are not printed.
            return string.Format("[ORLTestData: TimeStamp={0}, OrlMeasurement={1}, IOR={2}, Wavelength={3}, TestDirection={4}]", 
                TimeStamp, OrlPowerMeasurement, IOR, Wavelength, TestDirection);
        }
    }
}

namespace Gemini.Olts
{
	/// <summary>
	/// data type to define a length measurement.
	/// </summary>
	public class LengthTestData
	{
		/// <summary>
		/// The length the device reports assumes this index of refraction; Length rescales by
		/// DEFAULT_IOR / Ior.
		/// </summary>
		private const double DEFAULT_IOR = 1.5;
		/// <summary>
		/// Initializes a new instance of the <see cref="Gemini.Olts.LengthTestData"/> class.
		/// </summary>
        public LengthTestData()
        {
            // Local clock time at construction; TimeZone is stored separately and never filled in
            // here.
            TimeStamp = System.DateTime.Now;
        }
		
		/// <summary>
		/// Gets or sets the time stamp.
		/// </summary>
		/// <value>The time stamp.</value>
        public System.DateTime TimeStamp { get; set; }

		/// <summary>
		/// Gets the type of the opm.
		/// </summary>
		/// <value>The type of the opm.</value>
		public OPMType OpmType { get; set; }

		/// <summary>
		/// Gets or sets the wavelength.
		/// </summary>
		/// <value>The wavelength.</value>
		public int Wavelength { get; set; }

		/// <summary>
		/// Gets or sets the measured length.
		/// </summary>
		/// <value>The measured length.</value>
		public double MeasuredLength { get; set; }

		/// <summary>
		/// Gets or sets the length reference.
		/// </summary>
		/// <value>The length reference.</value>
		public double LengthReference { get; set; }

		/// <summary>
		/// Gets or sets the unadjusted length.
		/// </summary>
		/// <value>The unadjusted length.</value>
		public double UnadjustedLength
		{
			get
			{
				// Length with the reference lead removed, e.g. 1250.0 measured minus 50.0
				// reference gives 1200.0.
				return MeasuredLength - LengthReference;
			}
			set
			{
				// Writing this changes MeasuredLength and keeps LengthReference, so later reads
				// stay consistent.
				MeasuredLength = value + LengthReference;
			}
		}

		/// <summary>
		/// Gets or sets the time zone.
		/// </summary>
		/// <value>The time zone.</value>
		public string TimeZone { get; set;}

		/// <summary>
		/// Gets or sets the group mode index of refraction used to calibrate the resultant length value
		/// </summary>
		/// <value>The group mode index of refraction.</value>
		public double Ior { get; set;}

		/// <summary>
		/// Gets or sets the length.
		/// </summary>
		/// <value>The length.</value>
		public double Length
		{
			get
			{
				// Ior defaults to 0 when never set, which makes this divide by zero and return
				// infinity or NaN. Example: 1200.0 * 1.5 / 1.4682 is about 1226.0.
				return UnadjustedLength * DEFAULT_IOR / Ior;
			}
			set
			{
				// Inverse of the getter, so setting Length then reading it returns the same value
				// when Ior is non-zero.
				UnadjustedLength= value * Ior / DEFAULT_IOR;
			}
		}

		/// <summary>
		/// Gets the default ior used to calibrate the resultant length value.
		/// </summary>
		/// <value>The default ior.</value>
		public double DefaultIOR
		{
			get
			{
				return DEFAULT_IOR;
			}
		}

		public override string ToString()
		{
			return string.Format("[LengthTestData: TimeStamp={0}, OpmType={1}, Wavelength={2}, UnadjustedLength={3}, Ior={4}, Length={5}]",
				TimeStamp, OpmType, Wavelength, UnadjustedLength, Ior, Length);
		}
	}
}

using System;

namespace Gemini.Olts
{
	/// <summary>
	/// defines the data type for a Loss Test
	/// </summary>
    public class LossTestData
    {
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Gemini.Olts.LossTestData"/> class.
        /// </summary>
        public LossTestData()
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
        /// Gets or sets the loss measurement.
        /// </summary>
        /// <value>The loss measurement.</value>
        public double LossMeasurement { get; set; }
                
        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>The reference.</value>
        public double Reference { get; set; }
        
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
		/// <returns>The string representation of the LossTestData</returns>
        public override string ToString()
        {
            return string.Format("[LossTestData: TimeStamp={0}, PowerMeasurement={1}, LossMeasurement={2}, Reference={3}, Wavelength={4}, TestDirection={5}, OpmType={6}]", TimeStamp, PowerMeasurement, LossMeasurement, Reference, Wavelength, TestDirection, OpmType);
        }
    }
}

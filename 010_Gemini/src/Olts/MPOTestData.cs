namespace Gemini.Olts
{    
	using System.Collections.Generic;

	/// <summary>
	/// This type represents a MultiPhysicalOptic (aak MPO cable)	
	/// </summary>
	public class MPOTestData
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Gemini.Olts.MPOTestData"/> class.
		/// </summary>
        public MPOTestData()
        {
            // Starts empty rather than null; entries are untyped, so any test-data record can be
            // stored.
            TestResults = new List<object>();
        }

		/// <summary>
		/// Gets or sets the channel number.
		/// </summary>
		/// <value>The channel number.</value>
        public int ChannelNumber { get; set; }

		/// <summary>
		/// Gets or sets the Polarity of a MTP connector.
		/// </summary>
		/// <value>The mpo polarity.</value>
        public MPOPolarity MpoPolarity { get; set; }

		/// <summary>
		/// Gets or sets the test results.
		/// </summary>
		/// <value>The test results.</value>
        public IList<object> TestResults { get; set; }

		/// <summary>
		/// Overriding ToString method for debugging.
		/// </summary>
		/// <returns>The string representation of the MPOTestData</returns>
		public override string ToString()
		{
			// TestResults prints as the list's type name, not its contents.
			return string.Format("[MPOTestData: ChannelNumber={0}, MpoPolarity={1}, TestResults={2}]", ChannelNumber, MpoPolarity, TestResults);
		}
	}
}

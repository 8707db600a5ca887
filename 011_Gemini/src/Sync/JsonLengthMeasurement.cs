/*
 * Carries a length measurement's value and timestamp in serializable form and converts it to and
 * from the model; only those two fields round-trip.
 */
namespace Gemini.Sync
{
	public class JsonLengthMeasurement
	{
		public double length {get; set;}
		public long timestamp { get; set; }

		public JsonLengthMeasurement()
		{
		}

		public JsonLengthMeasurement(Models.LengthMeasurement lengthMeasurement)
		{
			this.length = lengthMeasurement.Length;
			this.timestamp = lengthMeasurement.Timestamp;
		}

		public Models.LengthMeasurement ToLengthMeasurement() {
			Models.LengthMeasurement lengthMeasurement = new Models.LengthMeasurement (this.length);
			lengthMeasurement.Timestamp = this.timestamp;
			return  lengthMeasurement;
		}

		public override string ToString()
		{
			// double.ToString uses the current culture, so the decimal separator in this output
			// can vary.
			return $"{this.GetType()} length:{this.length.ToString() ?? string.Empty} timestamp:{this.timestamp}";
		}
	}
}

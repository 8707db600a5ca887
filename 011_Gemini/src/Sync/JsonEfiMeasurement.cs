/*
 * Serializable form of an EFI measurement for sync. It carries the pass flag, rule id, time and
 * time zone. When a data loader is supplied and the measurement has a file, it also carries the
 * main and overlay image data as Base64 strings.
 */
using System;

namespace Gemini.Sync
{
	public class JsonEfiMeasurement
	{
		public static String BLUETOOTH_FOLDER;

		public string passed { get; set;}
		public string standard { get; set;}
		public Int64 timestamp { get; set;}
		public string gifOverlay { get; set;}
		public string mainJpeg { get; set;}
		public string timeZone { get; set;}

		public JsonEfiMeasurement()
		{
		}

		public JsonEfiMeasurement(Models.EfiMeasurement efiMeasurement, Client.IEfiDataLoader efiDataLoader) 
		{
			// The bool is stored as text through string concatenation; ToMeasurement reads back
			// only its first character.
			this.passed = "" + efiMeasurement.Passed;
			this.standard = efiMeasurement.GetRule().Id;
			this.timestamp = efiMeasurement.Timestamp;
			this.timeZone = efiMeasurement.Timezone;

			if(efiMeasurement.HasFilename() && efiDataLoader != null)
			{
				this.mainJpeg = efiDataLoader.loadMainEfiDataAsBase64(efiMeasurement);
				this.gifOverlay = efiDataLoader.loadOverlayEfiDataAsBase64(efiMeasurement);
			}
		}

		public Models.EfiMeasurement ToMeasurement() 
		{
			// A null value becomes 'N', and an empty string throws at index 0. Image data is not
			// restored, and the new measurement gets null for its first two constructor arguments.
			char p = passed == null ? 'N' : passed.ToCharArray() [0];
			Models.EfiMeasurement measurement = new Models.EfiMeasurement (null, null, p, standard);
			measurement.Timestamp = timestamp;
			measurement.Timezone = timeZone;

			return  measurement;
		}
	}
}

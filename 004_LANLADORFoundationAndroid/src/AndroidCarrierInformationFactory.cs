/*
 * Builds carrier information from three one-line files in the absolute /foundation/ directory,
 * using a fixed default for any value it cannot read. GetCarrierInfomation fills a new dictionary
 * under three fixed keys through ReadOrInsertDefault, which reads each file's first line via
 * ReadVersionFile, and then wraps the dictionary in CarrierInformation.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LANLADOR.Foundation.Common;

using File = Java.IO.File;

namespace LANLADOR.Foundation.Android
{
	public class AndroidCarrierInformationFactory : ICarrierInformationFactory
	{
		const string FOUNDATION_DIR = "/foundation/";
		const string MODEL_FILE = "model";
		const string HARDWARE_FILE = "hardware_version";
		const string SN_FILE = "serial_number";

		const string DEFAULT_MODEL = "rogue1";
		const string DEFAULT_SN = "Rogue";
		const string DEFAULT_HARDWARE_VERSION = "DEFAULT";

		/// <summary>
		/// Gets the carrier infomation.
		/// </summary>
		/// <returns>The carrier infomation.</returns>
		public CarrierInformation GetCarrierInfomation()
		{
			var info = new Dictionary<string, string>();

			ReadOrInsertDefault(new File( FOUNDATION_DIR, MODEL_FILE ), "model_key", DEFAULT_MODEL, info);
			ReadOrInsertDefault(new File( FOUNDATION_DIR, HARDWARE_FILE ), "hardware_version_key", DEFAULT_HARDWARE_VERSION, info);
			ReadOrInsertDefault(new File( FOUNDATION_DIR, SN_FILE ), "serial_number_key", DEFAULT_SN, info);

			return new CarrierInformation(info);
		}

		/// <summary>
		/// Any exception while checking or reading the file is swallowed and the default is stored
		/// instead, so one missing or unreadable file does not abort the whole lookup.
		/// </summary>
		private void ReadOrInsertDefault(File file, String key, String defaultValue, Dictionary<string, string> info)
		{
			try
			{
				if (file.Exists ())
				{
					info.Add (key, ReadVersionFile (file.AbsolutePath));
				}
				else
				{
					info.Add (key, defaultValue);
				}
			}
			catch
			{
				info.Add (key, defaultValue);
			}
		}

		/// <summary>
		/// Reads the version file.
		/// </summary>
		/// <returns>The version file.</returns>
		/// <param name="path">Path.</param>
		private string ReadVersionFile(string path)
		{
			// Only the first line is returned; an empty file yields null, which is stored as is
			// rather than replaced by the default.
			using (StreamReader reader = new StreamReader (path))
			{
				return reader.ReadLine ();
			}
		}
	}
}

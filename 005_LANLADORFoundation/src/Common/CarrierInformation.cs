using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LANLADOR.Foundation.Common
{
	/// <summary>
	/// Read-only view over a raw key/value map of device identity. Keys that are absent read as
	/// null.
	/// </summary>
	public class CarrierInformation
	{
		public const string MODEL_KEY = "model_key";
		public const string SN_KEY = "serial_number_key";
		public const string HARDWARE_VERSION_KEY = "hardware_version_key";

		private readonly Dictionary<string, string> _rawInfo;

		public string SerialNumber { get; set; }

		public string HardwareVersion {
			get{ return GetValueForKey(HARDWARE_VERSION_KEY); }
		}

		public string Model {
			get { return GetValueForKey(MODEL_KEY); }
		}

		public string Launcher {
			get {
				// Most entries are read under fixed keys that are not exposed as constants, so
				// these strings must match what the device sends.
				return GetValueForKey ("com.elbetor.foundation.launcher");
			}
		}

		public string DataStorageService {
			get {
				return GetValueForKey ("com.elbetor.foundation.datastorageservice");
			}
		}

		public string PowerManagerService {
			get {
				return GetValueForKey ("com.elbetor.powermanagerservice");
			}
		}

		public string PowerManagerFirmware {
			get {
				return GetValueForKey ("powermanagerfirmware");
			}
		}

		public string MPOSwitchService {
			get {
				return GetValueForKey ("com.elbetor.foundation.geminimposervice");
			}
		}

		public string BluetoothPairing {
			get {
				return GetValueForKey ("com.elbetor.foundation.bluetoothqr");
			}
		}

		public CarrierInformation(Dictionary<string, string> rawInfo)
		{
			_rawInfo = rawInfo;
			// The serial number is copied once here, so later changes to the map do not update
			// SerialNumber.
			if (_rawInfo.ContainsKey (SN_KEY)) {
				SerialNumber = _rawInfo [SN_KEY];
			}
		}

		public override string ToString ()
		{
			return $" Serial #: {SerialNumber ?? ""}\n" +
				$" Launcher: {Launcher ?? ""}\n" +
				$" Data Storage Service: {DataStorageService ?? ""}\n" +
				$" Power Manager Service: {PowerManagerService ?? ""}\n" +
				$" Power Manager Firmware: {PowerManagerFirmware ?? ""}\n" +
				$" MPO Switch Service: {MPOSwitchService ?? ""}\n" +
				$" Bluetooth Pairing: {BluetoothPairing ?? ""}";
		}

		private string GetValueForKey(string key)
		{
			if (_rawInfo.ContainsKey (key)) {
				return _rawInfo [key];
			}

			return null;
		}
	}

	/// <summary>
	/// Typed view over a manifest map. Setters write straight into the shared dictionary that
	/// RawManifest exposes.
	/// </summary>
	public class FoundationManifest
	{

		private readonly Dictionary<string, string> _rawManifest;

		public string PublicKey {
			get{ return GetValueForKey("PublicKey"); }
			set{ _rawManifest["PublicKey"] = value; }
		}

		public string Model {
			get{ return GetValueForKey("Model"); }
			set{ _rawManifest["Model"] = value; }
		}

		public string CompanyName {
			get{ return GetValueForKey ("CompanyName"); }
			set{ _rawManifest ["CompanyName"] = value; }
		}

		/// <summary>
		/// Gets or sets the hardware version.
		/// The version should be indicative of the Host hardware in the following X.Y form
		/// where X is an increment with significant hardware changes and Y is an increment
		/// associated with minor changes e.g. a connector or peripheral update.
		/// 
		/// Multiple companies can use the Foundation and the combination
		/// of company name and hardware version uniquely identifies the hardware so manage this
		/// versioning in a way unique to your deployment.
		/// </summary>
		public string HardwareVersion {
			get{ return GetValueForKey("HardwareVersion"); }
			set{ _rawManifest["HardwareVersion"] = value; }
		}

		public string SerialNumber {
			get{ return GetValueForKey("SerialNumber"); }
			set{ _rawManifest["SerialNumber"] = value; }
		}

		/// <summary>
		/// Gets or sets when calibration should be performed at startup
		/// </summary>
		public bool CalibrationStartup {
			get {
				try {
					// A missing value (null gives ArgumentNullException) or a value other than
					// "true"/"false" (case-insensitive) both read as false.
					return Boolean.Parse(GetValueForKey("CalibrationStartup"));
				} catch(ArgumentNullException) {
					return false;
				} catch(FormatException) {
					return false;
				}
			}
			set {
				_rawManifest["CalibrationStartup"] = value.ToString();
			}
		}

		/// <summary>
		/// Gets or sets when calibration was previously performed
		/// </summary>
		public DateTime? CalibrationDate {
			get {
				try {
					var s = GetValueForKey("CalibrationDate");
					if (s == null) {
						throw new NullReferenceException();
					}
					// Expects "year/month/day" without padding, e.g. "2024/3/7". Too few pieces,
					// non-numeric pieces or an impossible date are logged and give null.
					var pieces = s.Split('/');
					int year = int.Parse(pieces[0]);
					int month = int.Parse(pieces[1]);
					int day = int.Parse(pieces[2]);

					return new DateTime(year, month, day);
				} catch(Exception ex) {
					Logger.GetLogger().Log("FoundationManifest : Error, " + ex.Message);
					return null;
				}
			}
			set {
				// Assigning null throws InvalidOperationException from the cast.
				var year = ((DateTime)value).Year;	
				var month = ((DateTime)value).Month;
				var day = ((DateTime)value).Day;
				var dateString = year + "/" + month + "/" + day;
				_rawManifest["CalibrationDate"] = dateString;
			}
		}

		public string FirmwareVersion {
			// Stored under "Version", not "FirmwareVersion".
			get{ return GetValueForKey("Version"); }
			set{ _rawManifest["Version"] = value; }
		}

		/// <summary>
		/// Gets or sets the vendor identifier.
		/// </summary>
		public string Vid {
			get{ return GetValueForKey("Vid"); }
			set{ _rawManifest["Vid"] = value; }
		}

		/// <summary>
		/// Gets or sets the product identifier.
		/// </summary>
		public string Pid {
			get{ return GetValueForKey("Pid"); }
			set{ _rawManifest["Pid"] = value; }
		}

		/// <summary>
		/// Gets or sets the baud rate.
		/// </summary>
		public string BaudRate {
			get{ return GetValueForKey("BaudRate"); }
			set{ _rawManifest["BaudRate"] = value; }
		}

		/// <summary>
		/// Gets or sets the data bits.
		/// </summary>
		public string DataBits {
			get{ return GetValueForKey("DataBits"); }
			set{ _rawManifest["DataBits"] = value; }
		}

		/// <summary>
		/// Gets or sets the stop bits.
		/// </summary>
		public string StopBits {
			get{ return GetValueForKey("StopBits"); }
			set{ _rawManifest["StopBits"] = value; }
		}

		/// <summary>
		/// Gets or sets the parity.
		/// </summary>
		public string Parity {
			get{ return GetValueForKey("Parity"); }
			set{ _rawManifest["Parity"] = value; }
		}

		/// <summary>
		/// Gets or sets the flow control.
		/// </summary>
		public string FlowControl {
			get{ return GetValueForKey("FlowControl"); }
			set{ _rawManifest["FlowControl"] = value; }
		}

		[Obsolete]
		public string Type {
			get{ return GetValueForKey("Type"); }
			set{ _rawManifest["Type"] = value; }
		}

		public Dictionary<string, string> RawManifest {
			get {
				return _rawManifest;
			}
		}

		public FoundationManifest (Dictionary<string, string> rawManifest)
		{
			_rawManifest = rawManifest;
		}

		private string GetValueForKey(string key)
		{
			if (_rawManifest.ContainsKey (key)) {
				return _rawManifest[key];
			}

			return null;
		}
	}
}

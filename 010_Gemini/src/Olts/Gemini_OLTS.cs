using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation;
using Gemini.Olts;

[assembly: System.Reflection.AssemblyVersion("1.0.*")]
namespace Gemini.Olts
{
	#region Enums
	/// <summary>
	/// OLTS OPM Types
	/// </summary>
	public enum OPMType
	{
		/// <summary>
		/// Open air OPM (In Lab OLTS)
		/// </summary>
		OpenAir,
		/// <summary>
		/// Coupled OPM (SOLTc)
		/// </summary>
		Coupled
	}
	/// <summary>
	/// Test direction for OPM Tests
	/// </summary>
	public enum OltsTestMethods
	{
		/// <summary>
		/// Verision 1
		/// </summary>
		OneJumper,
		/// <summary>
		/// Version 2
		/// </summary>
		TwoJumper,
		/// <summary>
		/// Version 3
		/// </summary>
		ThreeJumper
	}
	/// <summary>
	/// Indicates the current operating state of the unit
	/// </summary>
	public enum OLTSStates
	{
		/// <summary>
		/// The ULA is currently searching
		/// </summary>
		Searching,
		/// <summary>
		/// The ULA is trying to establish communications with another ULA
		/// </summary>
		Linking,
		/// <summary>
		/// The ULA is linked to another ULA
		/// </summary>
		Linked,
		/// <summary>
		/// The ULA's communication link is opening for a test to start.
		/// </summary>
		Testing
	}
	/// <summary>
	/// Test Directions
	/// </summary>
	public enum TestDirections
	{
		/// <summary>
		/// The source is the Main unit and the remote the target
		/// </summary>
		MainToRemote,
		/// <summary>
		/// The source is the Remote unit and the remote the Main
		/// </summary>
		RemoteToMain,
		/// <summary>
		/// The test status is defined for a bidirectional test (buffers will differentiate)
		/// </summary>
		Bidirectional
	}
	/// <summary>
	/// TestTypes is a bit-flag set: each member is a distinct power of two, so a test request can
	/// combine several types with bitwise OR, for example Olts | Orl | Length gives 0x0007. A new
	/// member must take the next unused bit (0x0040) rather than the next integer, or it would
	/// overlap an existing combination and make HasFlag checks ambiguous. The attribute sits above
	/// the XML comment, which still attaches to the enum because documentation comments are bound
	/// to the declaration that follows them. There is no zero member, so an empty selection has no
	/// name of its own and shows as the numeric value 0 in ToString and serialization.
	/// </summary>
	[Flags]
	/// <summary>
	/// Test type
	/// </summary>
	public enum TestTypes
	{
		/// <summary>
		/// No test
		/// </summary>
		None = 0x0000,
		/// <summary>
		/// OLTS Loss test
		/// </summary>
		Olts = 0x0001,
		/// <summary>
		/// ORL Test
		/// </summary>
		Orl = 0x0002,
		/// <summary>
		/// Length Test
		/// </summary>
		Length = 0x0004,
		/// <summary>
		/// Power Measurement Test
		/// </summary>
		OpmPower = 0x0008,
		/// <summary>
		/// Loss at a fixed wavelength
		/// </summary>
		OpmLoss = 0x0010,
		/// <summary>
		/// The test will create the reference at the test wavelength and return the result
		/// </summary>
		SelfReference = 0x0020
	}
	/// <summary>
	/// Physical ports that the test head supports
	/// </summary>
	public enum PhysicalPorts
	{
		/// <summary>
		/// Left port
		/// </summary>
		Left = 108,
		/// <summary>
		/// Right port
		/// </summary>
		Right = 114,
		/// <summary>
		/// Left + Center ports
		/// </summary>
		LeftCenter = 109,
		/// <summary>
		/// Right + center ports
		/// </summary>
		RightCenter = 115,
		/// <summary>
		/// Center port only
		/// </summary>
		Center = 99,
		/// <summary>
		/// Unknown or disconnected units
		/// </summary>
		Unknown = 100
	}
	/// <summary>
	/// List of SingleMode Wavelengths
	/// </summary>
	public enum SingleModeWaveLengths	{ THIRTEENTEN = 1310, FOUTEENNINETY = 1490, FIFTEENFIFTY = 1550, SIXTEENTWENTYFIVE = 1625, SIXTEENFIFTY = 1650 };
	/// <summary>
	/// Vfl Modes
	/// </summary>
	public enum VflModes
	{
		/// <summary>
		/// Turn off the VFL
		/// </summary>
		Off,
		/// <summary>
		/// Turn on the VFL
		/// </summary>
		On,
		/// <summary>
		/// Blink VFL
		/// </summary>
		Blink,
	}
	#endregion
	#region Delegates
	/// <summary>
	/// API for On/Off VFL
	/// </summary>
	/// <param name="mode"> On, Off or Blinking</param>
	public delegate void OnVFLChangedListener(VflModes mode);
	/// <summary>
	/// Generic API for Error Data
	/// </summary>
	/// <param name="exception">Exception from the process</param>
	public delegate void OnErrorListener(Exception exception);
	/// <summary>
	/// When an event from the remote happens that the client program should know about
	/// </summary>
	public delegate void OnGeminiEventListener(GeminiEvents geminiEvent);
	/// <summary>
	/// When a complete remote Gemini request has been completed
	/// </summary>
	/// <param name="response">Response received</param>
	/// <param name="error">Exception from the process</param>
	public delegate void OnGeminiRequestCompleteListener(GeminiResponse response, Exception error);
	/// <summary>
	/// API for setting the wavelengths
	/// </summary>
	/// <param name="wavelength">The wavelengths to be set on the unit</param>
	/// <param name="engine">Which ports to set these wavelengths on</param>
	public delegate void OnWavelengthsReceived(IList<int> wavelength, OLTSEngine engine);
	/// <summary>
	/// Gets the new tone from the remote
	/// </summary>
	/// <param name="tone">The tone index to set (Gemini 100Hz / Saber 270Hz)</param>
	public delegate void OnToneReceived(IList<int> tone);
	/// <summary>
	/// Event to return the test data for an MPO test
	/// </summary>
	/// <param name="data">The data received from the test, null if failure.</param>
	/// <param name="complete">True if the entire test has completed</param>
	public delegate void OnMPOTestDataListener(MPOTestData data, bool complete);
	/// <summary>
	/// Event to return the progress to the caller for an MPO test
	/// </summary>
	/// <param name="progressParams">The progress parameters</param>
	public delegate void OnMpoProgressListener(MpoProgressParameters progressParams);
	/// <summary>
	/// Triggered when the test operation is complete
	/// </summary>
	public delegate void OnDoneListener();
	/// <summary>
	/// Returns the reference to the server
	/// </summary>
	/// <typeparam name="T">The type of data</typeparam>
	/// <param name="references">An array of reference data</param>
	public delegate void OnReferencesReceived<T>(Dictionary<string, T> references);
	/// <summary>
	/// Returns the reference 
	/// </summary>
	/// <typeparam name="T1">The type of data for reference 1</typeparam>
	/// <typeparam name="T2">The type of data for reference 2</typeparam>
	/// <param name="references1">An array of reference data for return wavelength 1</param>
	/// <param name="references2">An array of reference data for return wavelength 2</param>
	public delegate void OnTwoReferencesReceived<T1, T2>(Dictionary<string, T1> references1, Dictionary<string, T2> references2);
	/// <summary>
	/// On test data received from remote
	/// </summary>
	/// <typeparam name="T">The type of test data returned</typeparam>
	/// <param name="testData">The complete test data from the remote to be returned to the caller</param>
	public delegate void OnTestDataReceived<T>(T testData);
	/// <summary>
	/// When a value changes on the datastore
	/// </summary>
	/// <param name="key">The key on the table that has been changed</param>
	/// <param name="value">The value that was changed</param>
	public delegate void OnDataChangedListener(string key, string value);
	/// <summary>
	/// Returns the current list of OLTSEngines available to attach to
	/// </summary>
	/// <param name="engines">Current list of engines to subscribe to</param>
	public delegate void OnEnginesReceived(IList<OLTSEngine> engines);
	/// <summary>
	/// Return true if the unit is currently running as main
	/// </summary>
	/// <param name="isMain">True if running as the main</param>
	public delegate void OnIsMainOrRemoteReceived(bool isMain);
	/// <summary>
	/// Returns the OLS status information to the client
	/// </summary>
	/// <param name="mode">Current mode operating as </param>
	/// <param name="tone">Current Tone Detected (Hz)</param>
	/// <param name="wavelengths">List of wavelengths being seen on the OLS</param>
	/// <param name="engine">The OLTS Engine this event was received on</param>
	public delegate void OnOLSStateChanged(OLTSEngine engine, OLSModes mode, int tone, IList<int> wavelengths);
	/// <summary>
	/// Triggered when an OLTSMessage has been received
	/// </summary>
	/// <param name="message">OLTSMessage containing the bytes received on the TCP/IP Linking and the source OLTSEngine that received it</param>
	public delegate void OnOLTSMessageReceived(OLTSMessage message);
	/// <summary>
	/// Called when a package transfer is completed
	/// </summary>
	/// <param name="packageName">The remote package being transferred</param>
	/// <param name="nextByte">The next byte that the unit needs, -1 if complete, or there is an exception</param>
	/// <param name="exception">Exception returned from the unit. If there was an error.</param>
	public delegate void OnStartPackageTransferCompleteListener(string packageName, int nextByte, Exception exception);
	/// <summary>
	/// Called when a package transfer is completed
	/// </summary>
	/// <param name="packageName">The remote package being transferred</param>
	/// <param name="nextByte">The next byte that the unit needs, -1 if complete, or there is an exception</param>
	/// <param name="exception">Exception returned from the unit. If there was an error.</param>
	public delegate void OnContinuePackageTransferCompleteListener(string packageName, int nextByte, Exception exception);
	/// <summary>
	/// Called when a install is requested
	/// </summary>
	/// <param name="started">Returns true if the installation was started</param>
	/// <param name="exception">Exception returned from the unit. If there was an error.</param>
	public delegate void OnStartInstallCompleteListener(bool started, Exception exception);
	/// <summary>
	/// Called when a get firmware version is completed
	/// </summary>
	/// <param name="versions">The list of versions of the packages to install. This may be null if there was a problem.</param>
	/// <param name="exception">Exception returned from the unit. If there was an error.</param>
	public delegate void OnGetVersionCompleteListener(List<FoundationPackageInfo> versions, Exception exception);
	/// <summary>
	/// Called when a get firmware version is completed
	/// </summary>
	/// <param name="toInstall">The list of versions of the packages to install. This may be null if there was a problem.</param>
	/// <param name="exception">Exception returned from the unit. If there was an error.</param>
	public delegate void OnGetPendingInstallCompleteListener(List<FoundationPackageInfo> toInstall, Exception exception);
	/// <summary>
	/// called when a get debug information is complete
	/// </summary>
	/// <param name="info">The gemini device information</param>
	public delegate void OnDeviceInformationReceived(DeviceInformation info);
	/// <summary>
	/// called when a get debug information is complete
	/// </summary>
	/// <param name="debugInfo">The gemini device debug information</param>
	public delegate void OnDebugInfoReceived(string debugInfo);
	/// <summary>
	/// Triggered when a response has been received from the remote for getting logcat information
	/// </summary>
	/// <param name="log">The log data from the unit</param>
	/// <param name="exception">Returns a exception if something has gone wrong.</param>
	public delegate void OnGetLogCatCompletedListener(string log, Exception exception);
	/// <summary>
	/// Triggered when a GET_LICENSE_LEVEL_DONE_RESPONSE event is received from unit.
	/// </summary>
	/// <param name="licenseLevel">The license level from the unit.</param>
	/// <param name="exception">Returns a exception if something has gone wrong.</param>
	public delegate void OnGetLicenseLevelCompletedListener(string licenseLevel, Exception exception);

	/// <summary>
	/// OnGetManifestFileCompleteListener
	/// </summary>
	/// <param name="manifests">The list of manifests record retrieved.</param>
	/// <param name="exception">Exception returned from the unit. If there was an error; if not exception should be null.</param>
	public delegate void OnGetManifestFileCompletedListener(List<FoundationManifest> manifests, Exception exception);
	/// <summary>
	/// Triggered when Set Manifest File has been completed.
	/// </summary>
	/// <param name="success">This indicates it succefully completed the process</param>
	/// <param name="exception">Exception returned from the unit. If there was an error; if not exception should be null.</param>
	public delegate void OnSetManifestFileCompletedListener(bool success, Exception exception);

	/// <summary>
	/// Triggered when a message is sent on the main unit to the remote
	/// </summary>
	public delegate void OnMessageSent();
	/// <summary>
	/// Event with an error string is triggered when there is a Data Store processing error.
	/// </summary>
	/// <param name="message">The error string detailing why the save failed.</param>
	public delegate void OnErrorDataStore(string message);
	/// <summary>
	/// Event with a success message string is triggered when there is a Data Store wrote data successfully.
	/// </summary>
	/// <param name="message">The success message informing the data is successfully saved.</param>
	public delegate void OnSuccessDataStore(string message);
	/// <summary>
	/// Returns the new state of the machine
	/// </summary>
	/// <param name="state">New state to which the gemini is connected to</param>
	/// <param name="engine">The OLTS Engine this event was received on</param>
	public delegate void OnStateChangedListener(OLTSStates state, OLTSEngine engine, OLTSEngine remoteEngine);
	/// <summary>
	/// Triggered when the test engine is activated
	/// </summary>
	public delegate void OnActivated();
	/// <summary>
	/// Triggered when the gemini changes channel on the test port.
	/// </summary>
	/// <param name="channel">The selected channel by the user which was changed to</param>
	public delegate void OnChannelChangedListener(int channel);

	/// <summary>
	/// PclTimerCallback has the same shape as a timer callback taking a single object state, so a
	/// method written for it can be passed wherever that shape is expected. It is internal, so it
	/// is not part of the public callback surface used between main and remote units and can change
	/// without affecting clients of this library.
	/// </summary>
	internal delegate void PclTimerCallback(Object state);
	#endregion
}

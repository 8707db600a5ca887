namespace Gemini
{
	/// <summary>
	/// Interface ids shared with the foundation manager; device UIDs begin with these strings, and
	/// they are compared by value.
	/// </summary>
	public static class GeminiDevices
	{
		/// <summary>
		/// Indicates the IOLTS device id
		/// </summary>
		public static readonly string IOLTS = "IOLTS";

		/// <summary>
		/// Indicates the IMPO device id
		/// </summary>
		public static readonly string IMPO = "IMPO";

		/// <summary>
		/// Indicates the IMPOSwitch hardware id
		/// </summary>
		public static readonly string IMPOSwitch = "IMPOSwitch";

		/// <summary>
		/// Indicates the IOLS hardware id
		/// </summary>
		public static readonly string IOLS = "IOLS";

		/// <summary>
		/// Indicates the IOPM hardware id
		/// </summary>
		public static readonly string IOPM = "IOPM";

		/// <summary>
		/// Indicates the IInstaller hardware id. Used for App installing and patching
		/// </summary>
		public static readonly string IInstaller = "IInstaller";

		/// <summary>
		/// Indicates the Manifest Information hardware id.
		/// </summary>
		public static readonly string IManifest = "IManifest";

		/// <summary>
		/// Indicates the IModule hardware id.
		/// </summary>
		public static readonly string IModule = "IModule";

		/// <summary>
		/// Indicates the IDataStore hardware id.
		/// </summary>
		public static readonly string IDATASTORE = "IDATASTORE";

		/// <summary>
		/// Indicates the logcat reader hardware id.
		/// </summary>
		public static readonly string IRogueDeviceLogFetchService = "IRogueDeviceLogFetchService";
	}
}

using Android.App;

namespace Gemini.Services
{
	/// <summary>
	/// Reads the app's version from its package information.
	/// </summary>
	public class VersionService : IVersionService
	{
		public string VersionName
		{
			get { return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName; }
		}

		public int VersionCode
		{
			get { return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode; }
		}

		public string GetVersion()
		{
			return VersionName;
		}
	}
}

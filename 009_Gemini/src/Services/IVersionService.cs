/*
 * Exposes the app's version name and code, and a version string.
 */
namespace Gemini.Services
{
	public interface IVersionService
	{
		string VersionName { get; }
		int VersionCode { get; }

		string GetVersion();
	}
}

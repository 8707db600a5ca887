/*
 * License code strings that LicenseUtility.Parse compares against uppercased input.
 */
namespace Gemini.Shared
{
	public class LicenseConstants
	{
		public const string CERT = "CERT";
		public const string OLTS = "OLTS";
		public const string INVALID = "INVALID";
		public const string NONE = "NONE";
	}
}

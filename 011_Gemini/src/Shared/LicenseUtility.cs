/*
 * Maps a license code string to a Licenses level.
 */
using System;
using Gemini.Shared.Licensing;

namespace Gemini.Shared
{
	public class LicenseUtility : ILicenseUtility
	{
		public Licenses Parse(string license)
		{
			if (license == null)
				return Licenses.Basic;
			
			// Matching ignores case: "cert" becomes "CERT" and yields Full, while null and every
			// other code yield Basic.
			switch (license.ToUpper())
			{
				case LicenseConstants.CERT:
					return Licenses.Full;
				case LicenseConstants.OLTS:
				case LicenseConstants.INVALID:
				case LicenseConstants.NONE:
				default:
					return Licenses.Basic;
			}
		}
	}
}

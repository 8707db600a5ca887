/*
 * Describes one installable package and compares version strings. Both strings are padded to the
 * same number of parts, and a packed major-number format is unpacked before comparing.
 */
using System;
using System.IO;

namespace LANLADOR.AppShell.Services
{
	public class Package
	{
		public bool New { get; set; }

		public bool Installed { get; set; }

		public string Model { get; set; }

		public string Name { get; set; }

		public string Version { get; set; }

		public string DisplayName { get; set; }

		public string IconURL { get; set; }

		public string URL { get; set; }

		public string Description { get; set; }

		public object Tag { get; set; }

		public object CloudTag { get; set; }

		public Func<Stream> CreateDataStream { get; set; }

		public InstallerPackage ParentPackage { get; set; }

		public InstallerMetadata MetaData { get; set; }

		public bool OverwriteRemoteCopy { get; set; }

		/// <summary>
		/// Both Version strings are padded with ".0" in place until they have equal dot counts and
		/// at least one dot; "5" against "4.3" becomes "5.0". Returns false if either string does
		/// not parse.
		/// </summary>
		public bool IsNewer(Package package)
		{
			while (NumberOfDots(package.Version) < NumberOfDots(Version) || NumberOfDots(package.Version) < 1)
			{
				package.Version += ".0";
			}

			while (NumberOfDots(Version) < NumberOfDots(package.Version) || NumberOfDots(Version) < 1)
			{
				Version += ".0";
			}

			System.Version ver1;
			System.Version ver2;

			if (System.Version.TryParse(Version, out ver1) && System.Version.TryParse(package.Version, out ver2))
			{
				if (IsSaturnVersion(ver1))
				{
					ver1 = ConvertSaturnVersion(ver1);
				}
				if (IsSaturnVersion(ver2))
				{
					ver2 = ConvertSaturnVersion(ver2);
				}

				return ver1.CompareTo(ver2) > 0;
			}
			return false;
		}



		private int NumberOfDots(string version)
		{
			int count = 0;
			foreach (char c in version.ToCharArray())
			{
				if (c.Equals('.'))
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// A Major strictly between 90000000 and 100100000 is treated as packed.
		/// </summary>
		public bool IsSaturnVersion(System.Version ver)
		{
			return ver.Major > 90000000 && ver.Major < 100100000;
		}

		/// <summary>
		/// Splits only Major. For example, 90102003 gives type 0, 901 reduced to 1, minor 2 and
		/// last part 3, so 0.1.2.3. The input's Minor, Build and Revision are dropped.
		/// </summary>
		public System.Version ConvertSaturnVersion(System.Version satVer)
		{
			int type = satVer.Major / 100000000;
			int majorMinor = satVer.Major % 100000000;
			int major = majorMinor / 100000;
			if (major > 900)
			{
				major -= 900;
			}

			majorMinor = majorMinor % 100000;
			int minor = majorMinor / 1000;

			int ver = majorMinor % 1000;

			return new System.Version(type, major, minor, ver);
		}
	}
}

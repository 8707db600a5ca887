/*
 * Groups one or more Package entries into one installable unit and turns per-package progress
 * messages into a single status line for that unit. InstallerService routes each progress message
 * to the ParentPackage of its Package, and that unit's SetProgress builds a new InstallProgress
 * each time. InstallerMetadata holds per-package flags. JsonPackage is a flat, string-only
 * serialization helper.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;

namespace LANLADOR.AppShell.Services
{
	public class InstallerMetadata
	{
		public string modelRegex { get; set; }
		public bool isModuleUpdate { get; set; }
		public bool updateOnly { get; set; }
		public int? priority { get; set; }
	}

	public class InstallerPackage
	{
		/// <summary>
		/// A new unit starts at status NONE with progress 0 and no message.
		/// </summary>
		public InstallerPackage()
		{
			InstallProgress = new InstallerProgress();
			InstallProgress.Status = InstallerStatusType.NONE;
		}

		public string Name { get; set; }

		public bool New { get; set; }

		public string Version { get; set; }

		public string DisplayName { get; set; }

		public string Description { get; set; }

		public bool Installing { get; set; }

		/// <summary>
		/// Example: Description "Core" with one package App v1.2 gives "Core\n\nIncluded
		/// Packages:\n- App (v1.2)\n".
		/// </summary>
		public string BundledDescription
		{
			get
			{
				string description = $"{Description}\n\nIncluded Packages:\n";
				foreach (Package package in Packages)
				{
					description += $"- {package.DisplayName} (v{package.Version})\n";
				}
				return description;
			}
		}

		public string IconURL { get; set; }

		public InstallerProgress InstallProgress { get; set; }

		public List<Package> Packages { get; set; }

		public PackageType Type { get; set; }

		public bool Installed { get; set; }

		public CancellationTokenSource Source { get; set; }

		/// <summary>
		/// Only the first package's metadata decides this. The result is false when the list is
		/// null or empty, or when that metadata is missing.
		/// </summary>
		public bool IsModuleUpdate
		{
			get
			{
				return Packages != null && Packages.Count > 0 && Packages[0].MetaData != null && Packages[0].MetaData.isModuleUpdate;
			}
		}

		/// <summary>
		/// Messages for packages outside this unit are ignored. An attached exception overrides the
		/// status: its message is shown and Installing is cleared. Every path that sets progress
		/// replaces InstallProgress with a new object rather than editing the old one.
		/// </summary>
		public void SetProgress(InstallerProgressMessage m)
		{
			var package = m.Package; int progress = m.Progress; InstallerStatusType status = m.Type; var error = m.Error;

			if (!Packages.Contains(package))
			{
				return;
			}

			InstallerProgress installProgress = new InstallerProgress { Progress = progress, Status = status, Exception = error };

			if (installProgress.Exception != null)
			{
				installProgress.Message = installProgress.Exception.Message;
				InstallProgress = installProgress;
				Installing = false;
				return;
			}

			string message = null;

			switch (installProgress.Status)
			{
				// NONE and DONE both set Installed and the success text.
				case InstallerStatusType.NONE:
				case InstallerStatusType.DONE:
					Installed = true;
					message = "Install Successful";
					installProgress.Message = message;
					InstallProgress = installProgress;
					return;

				case InstallerStatusType.PENDING_DOWNLOAD:
					Installed = false;
					message = "Waiting to download...";
					installProgress.Message = message;
					InstallProgress = installProgress;
					return;

				case InstallerStatusType.PREPARING_INSTALL:
					Installed = false;
					message = "Preparing Package for Installation...";
					installProgress.Message = message;
					InstallProgress = installProgress;
					return;

				case InstallerStatusType.PENDING_INSTALL:
					Installed = false;
					message = "Waiting to install...";
					installProgress.Message = message;
					InstallProgress = installProgress;
					return;

				case InstallerStatusType.PENDING_PUSH:
					Installed = false;
					message = "Waiting to push...";
					installProgress.Message = message;
					InstallProgress = installProgress;
					return;

				case InstallerStatusType.INSTALLING:
					Installed = false;
					message = "Installing...";
					installProgress.Message = message;
					InstallProgress = installProgress;
					return;

				// Downloading and pushing go on to the suffix and percentage steps. Statuses with
				// no case here, ERROR without an exception among them, also reach those steps with
				// message still null.
				case InstallerStatusType.DOWNLOADING:
					Installed = false;
					message = "Downloading ";
					break;

				case InstallerStatusType.PUSHING:
					Installed = false;
					message = "Pushing ";
					break;
			}

			// Example: DOWNLOADING for the second of three bundle packages at 40 gives
			// "Downloading  Package 2 of 3 (40%)", with two spaces from the joined strings.
			switch (Type)
			{
				case PackageType.BUNDLE:
					message += $" Package {Packages.IndexOf(package) + 1} of {Packages.Count}";
					break;

				case PackageType.OS:
					message += " OS ";
					break;

				default:
					message += " Application ";
					break;
			}


			// A progress value of exactly 101 shows trailing dots instead of a percentage.
			if (installProgress.Progress == 101)
			{
				message = $"{message}...";
			}
			else
			{
				message = $"{message} ({installProgress.Progress}%)";
			}

			installProgress.Message = message;
			InstallProgress = installProgress;
		}
	}


	public class JsonPackage //Json Serialization Helper
	{
		public string pkg { get; set; }
		public string version { get; set; }
		public string url { get; set; }
		public string softwareName { get; set; }
		public string softwareDescription { get; set; }
		public string iconURL { get; set; }
		public string metaData { get; set; }
	}
}

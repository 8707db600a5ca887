/*
 * Builds Android intents that hand files to other apps. SendEmail attaches a text file of the
 * given message, plus zipped database and log files, to one multi-attachment email. ShareFile and
 * ShareFiles offer files through the system chooser. Every attachment goes out as a FileProvider
 * content URI under the package's ".provider" authority, with read permission granted on the
 * intent. A failed zip is logged and only drops that attachment, while a failure writing the
 * message file puts the message in the email body instead.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Text;
using LANLADOR.Foundation.Common;
using Gemini.Providers;
using Gemini.Shared;
using System.Collections.Generic;
using System.Text;
using Java.IO;
using File = Java.IO.File;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using LANLADOR.AppShell.Services.Interfaces;
using FastZip = ICSharpCode.SharpZipLib.Zip.FastZip;
using Path = System.IO.Path;
using Android.Runtime;

namespace Gemini.Services
{
	public class ShareService : IShareService
	{
		private readonly Context _context;
		private readonly ILogger _logger;
		/// <summary>
		/// A fixed name, so each new database zip takes the place of the previous one in the cache
		/// directory.
		/// </summary>
		private const string DB_ZIP_FILE_NAME = "TurboAppDiagnostics.zip";
		/// <summary>
		/// Extra key under which ShareFiles passes targetDir to the receiving app.
		/// </summary>
		private const string TARGET_DIR_EXTRA = "target.directory";

		private LANLADOR.AppShell.Services.Interfaces.IFileService _appShellFileService;
		private LANLADOR.AppShell.Services.Interfaces.ILogger _appShellLogger;
		private ILogReader _appShellLogReader;
		private readonly IMarshalService _marshalService;

        public ShareService(IContextService service, ILogger logger, LANLADOR.AppShell.Services.Interfaces.IFileService fileService,
			LANLADOR.AppShell.Services.Interfaces.ILogger appShellLogger, ILogReader appShellLogReader,
			IMarshalService marshalService)
		{
			// The context is captured once here and reused by every later call.
			_context = service.GetCurrentContext() as Context;
			_logger = logger;
			_appShellFileService = fileService;
			_appShellLogger = appShellLogger;
			_appShellLogReader = appShellLogReader;
			_marshalService = marshalService;
		}

		/// <summary>
		/// Returns false only when no activity can handle the email intent. Attachment errors still
		/// send the email, with fewer attachments or with the message as body.
		/// </summary>
		public bool SendEmail(string message)
		{
			var emailIntent = new Intent(Intent.ActionSendMultiple, Uri.Parse("mailto:"));
			emailIntent.SetType("plain/text");

			//Leave the default email message the same to avoid having to translate package names into 
			//16 languages which got incredibly tedious.  
			var body = _context.GetString(Resource.String.email_support_default_message);

			// the attachment 
			emailIntent.PutExtra(Intent.ExtraEmail, new[] { "helpdesk@vendor.example" });
			emailIntent.PutExtra(Intent.ExtraSubject, _context.GetString(Resource.String.error_logs_subject));
			// NewTask allows the activity to be started from a context that is not an activity.
			emailIntent.AddFlags(ActivityFlags.NewTask);

			try
			{
				string fileString = TempFileAttachment(message);
				var fileNames = new List<IParcelable>();
				fileNames.Add(GetFileUri(fileString));

                // Each zip has its own try, so one failing zip still leaves the message file and
                // the other zip attached.
                try
				{
					string dbZippedFileString = CreateDbZip();

					_appShellLogger.Information(this.GetType().Name + " attaching zip database file" + dbZippedFileString);

					fileNames.Add(GetFileUri(dbZippedFileString));
				}
				catch (System.Exception e)
				{
					_appShellLogger.Exception("Error trying to zip the DB files {0}", e);
				}

				try
				{
					string logZippedFileString = CreateLogZip();

					_appShellLogger.Information(this.GetType().Name + " attaching zip log file" + logZippedFileString);

					fileNames.Add(GetFileUri(logZippedFileString));
				}
				catch (System.Exception e)
				{
					_appShellLogger.Exception("Error trying to zip the log files files {0}", e);
				}

				emailIntent.PutParcelableArrayListExtra(Intent.ExtraStream, fileNames);
				// Read permission lets the receiving app open the FileProvider URIs. It is added
				// only after the attachment list was fully built.
				emailIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
			}
			catch (System.Exception e)
			{
				_appShellLogger.Exception("Unable to add one or more attachments: {0}", e);
				//Send message in email instead of attachment.	 
				body = message;
			}

				// The body is set after the attachment block so the fallback assignment from its
				// catch takes effect.
				emailIntent.PutExtra(Intent.ExtraText, body);
			try
			{
				_context.StartActivity(emailIntent);
			}
			catch (ActivityNotFoundException e)
			{
				_logger.Error($"{base.GetType()}.ShowUserDoc generated an exception trying to launch the EMAIL intent:{e}");
				return false;
			}
			return true;
		}

#region File sharing methods

		/// <summary>
		/// Wraps the single file in a list so both entry points share one intent-building path.
		/// </summary>
		public void ShareFile(File file, string targetDir = null)
		{
			var files = new List<File>();
			files.Add(file);
			ShareFiles(files, targetDir);
		}

		public void ShareFiles(List<File> files, string targetDir = null)
		{
			var intent = new Intent();

			//Create details for the chooser
			string title = _context.GetString(Resource.String.title_share_file);

			//Important to use this. Cannot build this at runtime since package name is not static.
			string authorityName = $"{_context.PackageName}.provider";

			if (files.Count > 1)
			{
				intent.SetAction(Intent.ActionSendMultiple);

				var uriList = new List<Uri>();
				foreach(var f in files)
				{
					uriList.Add(FileProvider.GetUriForFile(_context, authorityName, f));
				}
				string type = _context.ContentResolver.GetType(uriList[0]);
				foreach(var uri in uriList)
				{
					if (_context.ContentResolver.GetType(uri) != type)
					{
						type = "*/*";
						break;
					}
				}

				intent.SetAction(Intent.ActionSendMultiple);
				intent.PutParcelableArrayListExtra(Intent.ExtraStream, new List<IParcelable>(uriList));
				intent.SetType(type);
				intent.SetFlags(ActivityFlags.GrantReadUriPermission);
			}
			else
			{
				// Indexes files[0], so the list must hold at least one file. The single-file path
				// uses ActionSend with one stream extra.
				var fileUri = FileProvider.GetUriForFile(_context, authorityName, files[0]);

				intent.SetAction(Intent.ActionSend);
				intent.SetType(_context.ContentResolver.GetType(fileUri));
				intent.PutExtra(Intent.ExtraStream, fileUri);
				intent.SetFlags(ActivityFlags.GrantReadUriPermission);
			}

			if (targetDir != null)
			{
				intent.PutExtra(TARGET_DIR_EXTRA, targetDir);
			}

			Intent chooser = Intent.CreateChooser(intent, title);
			chooser.AddFlags(ActivityFlags.NewTask);

			// The chooser is started through the marshal service's UI-thread runner rather than on
			// the calling thread.
			_marshalService.RunOnUiThread(() =>
			{
				_context.StartActivity(chooser);
			});
		}
		#endregion 

		/// <summary>
		/// Uses the application context rather than _context, with the same ".provider" authority
		/// that ShareFiles uses.
		/// </summary>
		private Uri GetFileUri(string fileName)
		{
			var context = Android.App.Application.Context;
			var f = new File(fileName);
			var uri = FileProvider.GetUriForFile(context, context.PackageName + ".provider", f);
			return uri;
		}


		/// <summary>
		/// Zips, without recursing, the files whose names match the regular expression ".*db" in
		/// the database path. The zip goes to the app's cache directory.
		/// </summary>
		private string CreateDbZip()
		{
			var db_zipper = new FastZip();

			// The app's own cache, not shared storage: other apps reach the zip only through the
			// FileProvider URI granted to the mail app.
			var cacheDir = _context.CacheDir;

			var dbZipFile = Path.Combine(cacheDir.Path, DB_ZIP_FILE_NAME);
			var dbFile = DatabaseHelper.GetDatabasePath();

			var fileFilter = @".*db";

			//Delete before we create new.  
			try
			{
				// A failed delete is only logged, and zipping still goes ahead.
				System.IO.File.Delete(dbZipFile);
			}
			catch (System.Exception e)
			{
				_appShellLogger.Exception("Error deleting DB zip file " + dbZipFile, e);
			}
			db_zipper.CreateZip(dbZipFile, dbFile, false, fileFilter);
			return dbZipFile;
		}

		private string CreateLogZip()
		{
			var logZipper = new FastZip();
			const string logZipName = "LANLADOR_ErrorLogs.zip";

			// Environment details are written to the app shell log before the log directory is
			// zipped.
			_appShellLogger.Information(_appShellLogReader.GetEnvironmentDetails());

			string targetFile = _appShellFileService.DownloadPath + "/" + logZipName;
			string srcPath = _appShellLogReader.GetLogDir();

			//Delete before we create new.  
			try
			{
				System.IO.File.Delete(targetFile);
			}
			catch (System.Exception e)
			{
				_appShellLogger.Exception("Error deleting LOG zip file " + targetFile, e);
			}
			// Unlike the database zip, this one recurses into subdirectories and applies no name
			// filter.
			logZipper.CreateZip(targetFile, srcPath, true, null);

			return targetFile;
		}

		// create a temporary file to attach to json
		private static string TempFileAttachment(string message)
		{
			// Writes the message as ASCII to log.txt in the public Downloads directory, replacing
			// any earlier file, and returns its absolute path. Non-ASCII characters are encoded as
			// "?".
			var externalStorage = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads);

			var output = new File(externalStorage, "log.txt");
			var outputStream = new FileOutputStream(output);
			outputStream.Write(Encoding.ASCII.GetBytes(message));
			outputStream.Close();
			return output.AbsolutePath;
		}
	}
}

/*
 * Copies data onto the device's file system from two sources: assets bundled in the Android
 * package and remote URLs. Asset copies run synchronously, or are awaited for text reads. The URL
 * download runs in the background and reports its outcome only through a
 * FileDownloadCompleteMessage on the shared messenger, so callers learn of success or failure by
 * subscribing rather than from a return value. A download lands in a uniquely named temporary file
 * first and is copied over the final name only after the transfer completes.
 */
using System.Threading.Tasks;
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using LANLADOR.Foundation.Common;
using Gemini.Providers;
using Gemini.Shared;
using GalaSoft.MvvmLight.Messaging;
using System.Net;
using System.Threading;
using Android.Webkit;

namespace Gemini.Services
{
	public class FileService : IFileService
	{
		private ILogger _logger;
		private IMessenger _messenger;

		public FileService(ILogger logger, IMessenger messenger)
		{
			_logger = logger;
			_messenger = messenger;
		}

		/// <summary>
		/// The name is resolved against the application's asset manager, not the file system, and
		/// the whole asset is returned as one string.
		/// </summary>
		public async Task<string> ReadResourceFileAsync(string filename)
		{
			var context = Android.App.Application.Context;
			// The reader, and so the asset stream, is disposed once the read completes.
			using (var sr = new StreamReader(context.Assets.Open(filename)))
			{
				return await sr.ReadToEndAsync();
			}
		}

		/// <summary>
		/// Returns destFilePath joined with the asset name. For example, asset "a.db" with
		/// destFilePath "/data/x" gives "/data/x/a.db".
		/// </summary>
		public string CreateLocalFileFromAsset(string sourceFileName, string destFilePath)
		{
			var context = Android.App.Application.Context;
			var destFileName = System.IO.Path.Combine(destFilePath, sourceFileName);
			// The asset is opened before the old file is deleted, so a missing asset throws
			// without touching an existing destination file.
			using (System.IO.Stream assetStream = context.Assets.Open(sourceFileName))
			{
            // Deleting first, together with FileMode.Create, makes the copy replace the previous
            // file rather than append to it.
            System.IO.File.Delete(destFileName);

			using (FileStream outputStream = new FileStream(destFileName, FileMode.Create))
			{

			byte[] buffer = new byte[1024];
			int count = 0;

			// Copies in 1024-byte chunks. Read returns 0 only at end of stream, and count limits
			// each write to the bytes actually read, which matters for a short final chunk.
			while ((count = assetStream.Read(buffer, 0, 1024)) > 0)
			{
				outputStream.Write(buffer, 0, count);
			}
			outputStream.Flush();
			outputStream.Close();
			}
			}

			return destFileName;
		}

		/// <summary>
		/// Returns at once. The download and the move into place run in a continuation, so errors
		/// reach callers only as messages.
		/// </summary>
		public void CreateLocalFileFromUrl(string sourceFileUrl, string destPath, string destFileName)
		{
			var webClient = new WebClient();
			var newFileName = System.IO.Path.Combine(destPath, destFileName);
			// The GUID suffix gives each download its own temporary file, so an existing file at
			// newFileName stays intact while the transfer runs.
			var newFileNameTemp = newFileName + Guid.NewGuid().ToString ();  
			webClient.DownloadFileTaskAsync(new System.Uri(sourceFileUrl), newFileNameTemp).ContinueWith(t =>
			{
				// On a failed download the error message is sent first. The exception thrown
				// afterwards only faults the continuation task, which this method does not return.
				if (t.IsFaulted)
				{
					var s = String.Format("{0}.CreateLocalFileFromUrl generated a Thread fault trying to download {1} to {2}", GetType(), sourceFileUrl, newFileName);
					_messenger.Send(new FileDownloadCompleteMessage(s, newFileName, t.Exception));
					throw new Exception(s, t.Exception);
				}

				try
				{
					// File.Copy without overwrite throws if the target exists, so any previous
					// file is deleted first.
					if ( System.IO.File.Exists(newFileName) )
					{
						System.IO.File.Delete(newFileName);
					}
					System.IO.File.Copy(newFileNameTemp, newFileName);
					System.IO.File.Delete(newFileNameTemp);  
				}
				catch (Exception ex)
				{
					// Copy or cleanup failures are reported with the exception text in the
					// message, and the early return keeps the success message from also being
					// sent.
					var s = String.Format("{0}.CreateLocalFileFromUrl generated an exception {1} trying to download {2} to {3}", GetType(), ex, sourceFileUrl, newFileName);
					_messenger.Send(new FileDownloadCompleteMessage(s, newFileName, ex));
					return;
				}
				// The success message carries the source URL where the failure messages carry the
				// formatted error text.
				_messenger.Send(new FileDownloadCompleteMessage(sourceFileUrl, newFileName));
			});
		}

		//Helper method for debugging CreateLocalFileFromUrl.  
		private void LogAttributes(string fileName)
		{
			// Logs one line per FileAttributes flag set on the file. Each test masks a single bit,
			// so several names can be logged for one file.
			_logger.Info($"{GetType()}.LogAttributes {fileName} Attributes:");
			var attributes = System.IO.File.GetAttributes(fileName);

			if((attributes & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive)
			{
				_logger.Info("Archive");
			}
			if((attributes & System.IO.FileAttributes.Compressed) == System.IO.FileAttributes.Compressed)
			{
				_logger.Info("Compressed");
			}
			if((attributes & System.IO.FileAttributes.Device) == System.IO.FileAttributes.Device)
			{
				_logger.Info("Device");
			}
			if((attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
			{
				_logger.Info("Directory");
			}
			if((attributes & System.IO.FileAttributes.Encrypted) == System.IO.FileAttributes.Encrypted)
			{
				_logger.Info("Encrypted");
			}
			if((attributes & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden)
			{
				_logger.Info("Hidden");
			}
			if((attributes & System.IO.FileAttributes.IntegrityStream) == System.IO.FileAttributes.IntegrityStream)
			{
				_logger.Info("IntegrityStream");
			}
			if((attributes & System.IO.FileAttributes.Normal) == System.IO.FileAttributes.Normal)
			{
				_logger.Info("Normal");
			}
			if((attributes & System.IO.FileAttributes.NoScrubData) == System.IO.FileAttributes.NoScrubData)
			{
				_logger.Info("NoScrubData");
			}
			if((attributes & System.IO.FileAttributes.NotContentIndexed) == System.IO.FileAttributes.NotContentIndexed)
			{
				_logger.Info("NotContentIndexed");
			}
			if((attributes & System.IO.FileAttributes.Offline) == System.IO.FileAttributes.Offline)
			{
				_logger.Info("Offline");
			}
			if((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
			{
				_logger.Info("ReadOnly");
			}
			if((attributes & System.IO.FileAttributes.ReparsePoint) == System.IO.FileAttributes.ReparsePoint)
			{
				_logger.Info("ReparsePoint");
			}
		}
	}
}

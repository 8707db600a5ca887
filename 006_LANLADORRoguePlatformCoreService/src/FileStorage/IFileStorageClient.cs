/*
 * Declares the contract for a client that reaches a file store asynchronously: checking paths and
 * free space, locating directories, listing files, moving bytes or files between local and remote
 * paths with optional progress reporting, watching directories and deleting. Every call except the
 * two synchronous setup methods takes a cancellation token and an optional per-call timeout.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;
using LANLADOR.Foundation.Protocols;

// ReSharper disable once CheckNamespace
namespace LANLADOR.RoguePlatform.CoreServices.FileStorage
{
	public interface IFileStorageClient
	{
		bool IsClientReady();
		void SetClientTimeout(int timeout);
		Task<bool> Exists(string path, CancellationToken token, int? timeout = null);
		Task<long> GetFreeSpace(string path, CancellationToken token, int? timeout = null);
		Task<string> GetFoundationDirectory(CancellationToken token, int? timeout = null);
		Task<string> GetModuleDirectory(CancellationToken token, int? timeout = null);
		Task<string> GetFileStorageDirectory(string key, CancellationToken token, int? timeout = null);
		Task<List<FileStorageFile>> GetFiles(string path, CancellationToken token, int? timeout = null);
		Task<FileStorageFile> GetFileHandle(string path, CancellationToken token, int? timeout = null);
		/// <summary>
		/// The PCLStorage collision option governs what happens when the remote destination already
		/// exists.
		/// </summary>
		Task<bool> PushBytes(byte[] localSource, string remoteDestination, CreationCollisionOption opts, CancellationToken token, ProgressUpdatedEventHandler handler = null, int? timeout = null);
		/// <summary>
		/// The caller supplies the destination array, so its length limits how much can be
		/// received.
		/// </summary>
		Task<long> PullBytes(string remoteSource, byte[] localDestination, CancellationToken token, long offset = 0, ProgressUpdatedEventHandler handler = null, int bufferSize = 30000, int? timeout = null);
		Task<bool> PushFile(IFile localSource, string remoteDestination, CreationCollisionOption opts, CancellationToken token, ProgressUpdatedEventHandler handler = null, int bufferSize = 30000, int? timeout = null);
		Task<bool> PullFile(string remoteSource, IFile localDestination, CancellationToken token, ProgressUpdatedEventHandler handler = null, int bufferSize = 30000, int? timeout = null);
		/// <summary>
		/// Watchers are added and removed by path; removal does not take the returned string.
		/// </summary>
		Task<string> AddDirectoryWatcher(string path, CancellationToken token, int updateIntervalSeconds = 3, int? timeout = null);
		Task<bool> RemoveDirectoryWatcher(string path, CancellationToken token, int? timeout = null);
		Task<bool> Delete(string path, CancellationToken token, int? timeout = null);
	}
}

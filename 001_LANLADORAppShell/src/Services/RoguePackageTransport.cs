/*
 * Pushes a package's bytes to a remote installer over a pipe protocol in fixed-size chunks and
 * reports progress through the installer notifier. Each chunk is a PushMessage request whose reply
 * carries NextByte, the offset the receiver wants next. A NextByte of -1 is the failure value
 * produced when a reply is missing or carries an error. A second manager for a remote repository
 * interface is built or dropped as messenger events announce that interface, and when it is
 * present it is probed first so an existing remote copy can be resumed or replaced. The
 * constructor's bulk flag picks between plain and windowed bulk protocol clients, the chunk size,
 * and which repository interface counts.
 */
using LANLADOR.AppShell.Services.Interfaces;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;
using LANLADOR.Foundation.Protocols;
using LANLADOR.RoguePlatform.CoreServices;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LANLADOR.AppShell.Services
{
	public class RoguePackageTransport : IPackageTransportService
	{
		/// <summary>
		/// Default manager for pushes, used unless package routing or the repository probe switches
		/// to the repository manager.
		/// </summary>
		private readonly IPipeProtocolManager _pipeManager;
		private readonly ILogger _logger;
		private readonly IInstallerProgressNotifier _notifier;
		private readonly IFoundationInterfaceService _interfaceService;
		private readonly IMessenger _messenger;
		/// <summary>
		/// Null whenever the repository interface for the current mode is absent. It is written
		/// from messenger callbacks, so each push reads whatever value is current at that moment.
		/// </summary>
		private IPipeProtocolManager _remoteRepoMgr;
		private readonly IConverterService _converter;
		/// <summary>
		/// True selects IBulkRemoteRepo, windowed bulk clients and 5 MiB chunks; false selects
		/// IRemoteRepo and 7000-byte chunks.
		/// </summary>
		private bool _sendBulk;
		public RoguePackageTransport(IPipeProtocolManager manager, ILogger logger, IInstallerProgressNotifier notifier, IFoundationInterfaceService foundationInterfaceService, IConverterService converter, IMessenger messenger, bool sendBulk)
		{
			_pipeManager = manager;
			_logger = logger;
			_notifier = notifier;
			_interfaceService = foundationInterfaceService;
			_converter = converter;
			_messenger = messenger;
			_sendBulk = sendBulk;

			_messenger.Register<InterfaceAvailableMessage>(this, (i) =>
			{
				InterfaceAvailable(i.InterfaceId);
			});

			// A removal clears the repository manager only when it names the interface of the
			// current mode, and removal of the other interface is ignored.
			_messenger.Register<InterfaceRemovedMessage>(this, (i) =>
			{
				if(_sendBulk)
				{
					if (i.InterfaceId.Equals("IBulkRemoteRepo"))
						_remoteRepoMgr = null;
				}
				else if(i.InterfaceId.Equals("IRemoteRepo"))
					_remoteRepoMgr = null;
			});

			// Interfaces that were already up before registration raise no message, so they are
			// checked here. InterfaceAvailable ignores the one that does not match the mode.
			if (_interfaceService.IsAvailable<IRemoteRepo>())
				InterfaceAvailable("IRemoteRepo");
			if (_interfaceService.IsAvailable<IRemoteRepoBulk>())
				InterfaceAvailable("IBulkRemoteRepo");
		}

		/// <summary>
		/// Builds a fresh manager over the interface's own pipe, replacing any earlier one; the
		/// bulk client sends with a window of 10.
		/// </summary>
		private void InterfaceAvailable(string id)
		{
			if(_sendBulk)
			{
				if (id.Equals("IBulkRemoteRepo"))
				{
					var remoteRepoBulk = _interfaceService.GetInstance<IRemoteRepoBulk>();
					_remoteRepoMgr = new PipeProtocolManager(remoteRepoBulk.Pipe, _logger);
					_remoteRepoMgr.Register(new BulkPipeProtocolClient<PushMessage, PushMessage>(_converter) { WindowSize = 10 });
				}
			}
			else
			{
				if (id.Equals("IRemoteRepo"))
				{
					var remoteRepo = _interfaceService.GetInstance<IRemoteRepo>();
					_remoteRepoMgr = new PipeProtocolManager(remoteRepo.Pipe, _logger);
					_remoteRepoMgr.Register(new PipeProtocolClient<PushMessage, PushMessage>(_converter));
				}
			}
		}

		public Task<bool> PushPackage(Package p, bool background, CancellationToken token)
		{
			// Packages without a parent, and any foreground push, go over the default pipe. Only
			// background child packages are routed to the repository.
			IPipeProtocolManager usePipeProtocolManager = _pipeManager;
			
			//if it is valid to send this package over the repo
			if(p.ParentPackage != null && background)
			{
				if (_remoteRepoMgr != null)
				{
					usePipeProtocolManager = _remoteRepoMgr;

					//if we need to overwrite the repo with this copy
					if (p.OverwriteRemoteCopy)
					{
						_logger.Debug("Deleting remote copy of " + p.DisplayName);
						DeleteRemoteCopy(background, p, usePipeProtocolManager, token);
						// Cleared so that a later push of the same package does not delete the
						// remote copy again.
						p.OverwriteRemoteCopy = false;
					}
				}
				else //worker package resides on remote system, leave it be
				{
					// With no repository available, the push reports success without sending
					// anything.
					return Task.Run(() => { return true; });
				}
			}
			
			// Both paths run on a worker task and report failure as false rather than by throwing.
			if(_sendBulk)
				return PushPackageOverBulk(p, usePipeProtocolManager, background, token);

			return PushPackageOverPipe(p, usePipeProtocolManager, background, token);
		}

		#region DeltaRepush
		private void DeleteRemoteCopy(bool background, Package p, IPipeProtocolManager pipeProtocolManager, CancellationToken token)
		{
			// Requests a transfer under the package version with a suffix appended, blocks until
			// the reply arrives, then puts the original version back. The reply's NextByte is not
			// examined.
			var ver = p.Version;
			p.Version += "123";
			var transfer = StartPackageTransfer(background, p, token, 15000, pipeProtocolManager);
			transfer.Wait();

			p.Version = ver;
		}
		#endregion

		#region PushPackageOverPipes
		private Task<bool> PushPackageOverPipe(Package p, IPipeProtocolManager pipeProtocolManager, bool background, CancellationToken token)
		{
			return Task.Run(() =>
			{
				try
				{
					_notifier.Notify(background, p, InstallerStatusType.PUSHING, 0, null);

					using (Stream data = p.CreateDataStream())
					{
						#region DeltaRepush
						// Probes the repository first with a 15-second timeout. A reply past the
						// end of the local data, for example 9000 against a 7000-byte stream,
						// triggers the replacement. Any other positive offset makes the repository
						// the target, so the upload continues there.
						if (_remoteRepoMgr != null)
						{
							var transferRepo = StartPackageTransfer(background, p, token, 15000, _remoteRepoMgr);
							transferRepo.Wait();
							var next = transferRepo.Result;

							//if the repo's position is more than the client's packages, its larger and we need to overwrite it
							if (next > data.Length)
							{
								DeleteRemoteCopy(background, p, _remoteRepoMgr, token);
							}
							else if (next != 0 && next != -1) //else we should resume
							{
								pipeProtocolManager = _remoteRepoMgr;
							}
						}
						#endregion

						// The start request returns the offset to send from, with 0 meaning the
						// beginning, and the stream is positioned there before the loop.
						var transfer = StartPackageTransfer(background, p, token, 5000, pipeProtocolManager);
						transfer.Wait();
						var nextByte = transfer.Result;

						if (nextByte == -1)
						{
							_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, new Exception("Package Transfer Failed"));
							return false;
						}

						long fullSize = data.Length;
						// Chunks are read 7000 bytes at a time, and a short read is copied into an
						// exact-size array so only the bytes actually read are sent.
						byte[] buffer = new byte[7000];
						int lastPercent = -1;
						var percentDone = 0;
						int byteCount = 0;
						data.Position = nextByte;
						// The loop ends when the receiver's offset reaches the stream length. Each
						// reply sets the next offset, so progress depends on the receiver
						// advancing it.
						while (nextByte < fullSize)
						{
							byteCount = data.Read(buffer, 0, buffer.Length);
							_logger.Information($"Sending: {byteCount} bytes");

							//if this is the last buffer, it may be smaller than what we allocated
							if (buffer.Length > byteCount)
							{
								byte[] smaller = new byte[byteCount];
								Array.Copy(buffer, smaller, byteCount);
								buffer = smaller;
							}

							try
							{
								var transferContinue = ContinuePackageTransfer(background, p, buffer, token, 5000, pipeProtocolManager);
								transferContinue.Wait();
								nextByte = transferContinue.Result;
								if (nextByte == -1)
								{
									_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, new Exception("Package Transfer Failed"));
									return false;
								}

								// Progress is the acknowledged offset over the full size, so 3500
								// of 7000 bytes gives 50. A notification goes out only when the
								// whole percent changes, and 100 is held back for the end.
								percentDone = (int)(((float)nextByte / (float)fullSize) * 100);
								if (lastPercent != percentDone && percentDone < 100)
								{
									_notifier.Notify(background, p, InstallerStatusType.PUSHING, percentDone, null);
									lastPercent = percentDone;
								}
							}
							catch (Exception e)
							{
								_logger.Error($"Failed StartPackageTransfer: {e}");
								_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, e);
								return false;
							}
						}
					}

					// Only a foreground push that ended up on the repository sends
					// prepareForInstall, reporting 99 first. A false reply aborts before 100 is
					// sent.
					if (pipeProtocolManager == _remoteRepoMgr && !background)
					{
						_notifier.Notify(background, p, InstallerStatusType.PUSHING, 99, null);
						var prepInstall = PrepareForInstall(background, p, token, 15000);
						prepInstall.Wait();
						if (!prepInstall.Result)
							return false;
					}

					_notifier.Notify(background, p, InstallerStatusType.PUSHING, 100, null);
				}
				catch (Exception e)
				{
					_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, e);
					return false;
				}

				return true;
			});
		}
		#endregion

		#region PushPackageOverBulk
		private Task<bool> PushPackageOverBulk(Package p, IPipeProtocolManager pipeProtocolManager, bool background, CancellationToken token)
		{
			return Task.Run(() =>
			{
				try
				{
					_notifier.Notify(background, p, InstallerStatusType.PUSHING, 0, null);

					using (Stream data = p.CreateDataStream())
					{
						#region DeltaRepush
						if (_remoteRepoMgr != null)
						{
							var transferRepo = StartPackageTransfer(background, p, token, 15000, _remoteRepoMgr);
							transferRepo.Wait();
							var next = transferRepo.Result;

							//if the repo's position is more than the client's packages, its larger and we need to overwrite it
							if (next > data.Length)
							{
								DeleteRemoteCopy(background, p, _remoteRepoMgr, token);
							}
							else if (next != 0 && next != -1) //else we should resume
							{
								pipeProtocolManager = _remoteRepoMgr;
							}
						}
						#endregion

						var transfer = StartPackageTransfer(background, p, token, 15000, pipeProtocolManager);
						transfer.Wait();
						var nextByte = transfer.Result;

						if (nextByte == -1)
						{
							_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, new Exception("Package Transfer Failed"));
							return false;
						}

						long fullSize = data.Length;
						// Bulk chunks are 5120 × 1024 = 5,242,880 bytes, and both the start
						// request and each chunk allow 15 seconds instead of 5.
						byte[] buffer = new byte[5120 * 1024];

						int lastPercent = -1;
						var percentDone = 0;
						int byteCount = 0;
						data.Position = nextByte;
						while (nextByte < fullSize)
						{
							byteCount = data.Read(buffer, 0, buffer.Length);
							_logger.Information($"Sending: {byteCount} bytes");

							//if this is the last buffer, it may be smaller than what we allocated
							if (buffer.Length > byteCount)
							{
								byte[] smaller = new byte[byteCount];
								Array.Copy(buffer, smaller, byteCount);
								buffer = smaller;
							}

							try
							{
								// The handler reports progress inside a chunk. With nextByte at 0,
								// a 5,242,880-byte chunk at 50 percent in a 10,485,760-byte
								// package gives 2,621,440 bytes in process, which is 25 percent.
								// The closure reads nextByte and buffer at the moment it is
								// called.
								var transferContinue = ContinuePackageTransfer(background, p, buffer, token, 15000, pipeProtocolManager, (progress) =>
								{
									var progressScale = (float)(progress / 100.00);
									var bytesInProcess = (float)(nextByte + (buffer.Length * progressScale));
									percentDone = (int)((bytesInProcess / fullSize) * 100);
									if (lastPercent != percentDone && percentDone < 100)
									{
										_notifier.Notify(background, p, InstallerStatusType.PUSHING, percentDone, null);
										lastPercent = percentDone;
									}
								});
								transferContinue.Wait();
								nextByte = transferContinue.Result;

								if (nextByte == -1)
								{
									_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, new Exception("Package Transfer Failed"));
									return false;
								}
							}
							catch (Exception e)
							{
								_logger.Error($"Failed StartPackageTransfer: {e}");
								_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, e);
								return false;
							}
						}
					}

					if (pipeProtocolManager == _remoteRepoMgr && !background)
					{
						_notifier.Notify(background, p, InstallerStatusType.PUSHING, 99, null);
						var prepInstall = PrepareForInstall(background, p, token, 15000);
						prepInstall.Wait();
						if (!prepInstall.Result)
							return false;
					}

					_notifier.Notify(background, p, InstallerStatusType.PUSHING, 100, null);
				}
				catch (Exception e)
				{
					_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, e);
					return false;
				}

				return true;
			});
		}
		#endregion

		#region CheckStatusInRogueRepo
		/// <summary>
		/// Sends startPackageTransfer to the repository manager and returns its NextByte, which is
		/// -1 on failure or timeout.
		/// </summary>
		private Task<int> CheckStatusInRogueRepo(bool background, Package package, CancellationToken token, int timeout)
		{
			return Task.Run(() =>
			{
				Task<int> status = StartPackageTransfer(background, package, token, timeout, _remoteRepoMgr);
				status.Wait();
				return status.Result;
			});
		}
		#endregion

		#region MoveToTemp
		/// <summary>
		/// Performs the same repository start request as CheckStatusInRogueRepo and returns its
		/// NextByte.
		/// </summary>
		private Task<int> MoveToTemp(bool background, Package package, CancellationToken token, int timeout)
		{
			return Task.Run(() =>
			{
				Task<int> result = StartPackageTransfer(background, package, token, timeout, _remoteRepoMgr);
				result.Wait();
				return result.Result;
			});
		}
		#endregion

		#region StartPackageTransfer
		/// <summary>
		/// Announces the package by name and version without data; the reply's NextByte is where
		/// sending should begin.
		/// </summary>
		private Task<int> StartPackageTransfer(bool background, Package package, CancellationToken token, int timeout, IPipeProtocolManager manager)
		{
			return Task.Run(() =>
			{
				var message = new PushMessage
				{
					Command = "startPackageTransfer",
					Version = package.Version,
					Name = package.Name
				};
				return SendMessageGetNextByte(background, message, package, token, timeout, manager);
			});
		}
		#endregion

		#region continuePackageTransfer
		/// <summary>
		/// Carries one chunk, and the optional handler is passed through to the manager to report
		/// progress within this request.
		/// </summary>
		private Task<int> ContinuePackageTransfer(bool background, Package package, byte[] data, CancellationToken token, int timeout, IPipeProtocolManager manager, ProgressUpdatedEventHandler handler = null)
		{
			return Task.Run(() =>
			{
				var message = new PushMessage()
				{
					Command = "continuePackageTransfer",
					Version = package.Version,
					Name = package.Name,
					Data = data
				};
				return SendMessageGetNextByte(background, message, package, token, timeout, manager, handler);
			});
		}
		#endregion

		#region PrepareForInstall
		/// <summary>
		/// Always addressed to the repository manager, and it succeeds unless the reply is missing
		/// or carries an error.
		/// </summary>
		private Task<bool> PrepareForInstall(bool background, Package package, CancellationToken token, int timeout)
		{
			return Task.Run(() =>
			{
				var message = new PushMessage
				{
					Command = "prepareForInstall",
					Version = package.Version,
					Name = package.Name
				};
				PushMessage response = SendMessageGetResult(background, message, package, token, timeout, _remoteRepoMgr);
				return !(response.NextByte == -1);
			});
		}
		#endregion
		#region SendMessageGetResult
		/// <summary>
		/// Blocks on the request. A null reply is reported to the notifier as a timeout, and an
		/// error reply is reported with its own exception. Both become a PushMessage with NextByte
		/// -1, so callers only need to check that one value.
		/// </summary>
		private PushMessage SendMessageGetResult(bool background, PushMessage message, Package p, CancellationToken token, int timeout, IPipeProtocolManager manager, ProgressUpdatedEventHandler handler = null)
		{
			PushMessage result = null;
			var request = manager.SendRequest<PushMessage, PushMessage>(message, token, timeout, handler);
			request.Wait();
			result = request.Result;
			if (result == null || result.Error != null)
			{
				_notifier.Notify(background, p, InstallerStatusType.ERROR, 0, result == null ? new TimeoutException("Installer request timed out") : result.Error);
				return new PushMessage { NextByte = -1 };
			}
			return result;
		}
		#endregion

		#region SendMessageGetNextByte
		/// <summary>
		/// Reduces a reply to its NextByte, so -1 means failure for every caller.
		/// </summary>
		private int SendMessageGetNextByte(bool background, PushMessage message, Package p, CancellationToken token, int timeout, IPipeProtocolManager manager, ProgressUpdatedEventHandler handler = null)
		{
			return SendMessageGetResult(background, message, p, token, timeout, manager, handler).NextByte;
		}
		#endregion
	}
}

/*
 * Brings the foundation up once per process and exposes what it builds. GetInitializer hands out
 * one lazily created instance. DefaultInitialization fills in a default data link creator and
 * converter, starts the manager and waits for its completion callback. It then creates the
 * messenger over an "Events" service pipe and the interface service on the manager. A second call
 * made while a run is in progress throws, and after a successful run later calls return the cached
 * manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.Foundation.Common;
using LANLADOR.Foundation.Converter;

namespace LANLADOR.Foundation.Common
{
	public class FoundationInitialization
	{
		public IFoundationManager Manager { get; private set; }

		public IFoundationMessenger Messenger { get; private set; }

		public IFoundationInterfaceService InterfaceService { get; private set; }

		public IFoundationRouter Router { get; private set; }

		public IConverterService Converter { get; private set; }

		private static readonly object _lock = new object();
		/// <summary>
		/// Volatile because the task thread writes these flags while callers read them outside the
		/// lock.
		/// </summary>
		private volatile bool _initializing;
		private volatile bool _initialized;
		private static FoundationInitialization _singleton;

		private int DEFAULT_TIME_OUT = 10000;
		private int DEFAULT_EVENT_PIPE_PORT = 500;

		private FoundationInitialization()
		{
			_initializing = false;
		}

		/// <summary>
		/// Once initialized, both arguments are ignored and the existing manager is returned.
		/// </summary>
		public Task<IFoundationManager> DefaultInitialization(IDataLinkCreator creator = null,
			IConverterService converter = null)
		{
			// use the double lock to test to see if we are already initialized. This first one does not execute in teh lock.
			if (_initialized)
			{
				return Task.Run(() => Manager);
			}

			lock (_lock)
			{
				if (_initializing)
				{
					throw new InvalidFoundationStateException("Already initializing");
				}

				_initializing = true;
			}


			return Task.Run(() =>
			{
				try
				{
					// Order matters: SetDefaults must run before InitializeSync, which hands
					// DataLinkCreator to the manager, and the messenger needs the manager to
					// create its pipe.
					DataLinkCreator = creator;
					Converter = converter;

					SetDefaults();

					InitializeSync();
					InitializeMessenger();
					InitializeInterfaceService();

					_initialized = true;

					return Manager;
				}
				catch (Exception e)
				{
					throw e;
				}
				finally
				{
					// Cleared on both success and failure, so a failed attempt can be retried.
					_initializing = false;
				}
			});
		}
        
		private IDataLinkCreator DataLinkCreator { get; set; }

		public bool Initialized
		{
			get { return _initialized; }
		}
		
		public static FoundationInitialization GetInitializer()
		{
			lock (_lock)
			{
				if (_singleton == null)
				{
					_singleton = new FoundationInitialization();
				}
			}

			return _singleton;
		}
		
		private void InitializeSync()
		{
			Manager = FoundationManager.GetManager();

			var reset = new ManualResetEventSlim();
			bool error = false;

			// Both listeners are set before Initialize so that a callback raised during it still
			// sets the event rather than being missed; Wait gives up after 10000 ms.
			Manager.SetOnInitializedCompleteListener(reset.Set);
			Manager.SetOnInitializedErrorListener((message, e) =>
			{
				error = true;
				reset.Set();
			});
			Manager.Initialize(DataLinkCreator);

			// If the timeout passes with no callback, initialization fails with an error.
			bool signalled = reset.Wait(DEFAULT_TIME_OUT);

			if (!signalled || error)
			{
				throw new InvalidFoundationStateException("Could not initialize");
			}

			Router = FoundationManager.GetRouter();
		}

		private void InitializeMessenger()
		{
			// Create the pipe, always local.
			FoundationPipe eventPipe = Manager.CreateServicePipe("Events", DEFAULT_EVENT_PIPE_PORT, "Pipe used to send and receive events");

			// Create the messenger.
			Messenger = new FoundationMessenger(eventPipe, Converter);
		}

		private void InitializeInterfaceService()
		{
			InterfaceService = new FoundationInterfaceService(Manager);
		}

		private void SetDefaults()
		{
			if (DataLinkCreator == null)
			{
				DataLinkCreator = new DefaultDataLinkCreator();
			}

			if (Converter == null)
			{
				ConverterService s = new ConverterService();
				s.DefaultService = new JsonConverterService();

				Converter = s;
			}
		}
	}
}

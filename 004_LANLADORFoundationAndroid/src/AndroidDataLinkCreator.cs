using System;
using System.Globalization;
using System.Net.Sockets;
using Android.Bluetooth;
using LANLADOR.Foundation.Common;
using LANLADOR.RoguePlatform.CoreServices.Android;

namespace LANLADOR.Foundation.Android
{
	/// <summary>
	/// Builds a data link from the socket a connection service opened and adds it to the Foundation
	/// router. The args are a Bluetooth socket (connected); a TCP socket, address and port; or a local
	/// socket and its name. FoundationManager.CreateDataLink wraps them as { type, args }.
	/// </summary>
	public class AndroidDataLinkCreator : IDataLinkCreator
	{
		private OnDataLinkCreatedListener _createdListener;
		private OnDataLinkCreationFailedListener _failedListener;

		public void CreateDataLink(params object[] args)
		{
			FoundationDataLink link;
			try
			{
				link = Create (args);

				IFoundationRouter router = FoundationManager.GetRouter ();
				if (router == null)
					throw new InvalidFoundationStateException ("The Foundation manager must be initialized before a data link is created.");
				router.AddDataLink (link);
			}
			catch (Exception ex)
			{
				Logger.GetLogger ().Log ("[AndroidDataLinkCreator] data link creation failed: {0}", ex.Message);
				if (_failedListener != null)
					_failedListener (ex);
				throw;
			}

			if (_createdListener != null)
				_createdListener (link);
		}

		private static FoundationDataLink Create(object[] args)
		{
			if (args == null || args.Length == 0)
				throw new ArgumentException ("A socket is needed to create a data link.");

			if (args.Length == 2 && args [1] is object[] && (args [0] is string || args [0] is DataLinkType))
				return Create ((object[])args [1]);

			object socket = args [0];

			if (socket is AndroidBluetoothSocket)
				socket = ((AndroidBluetoothSocket)socket).Socket;
			if (socket is BluetoothSocket)
				return new BluetoothDataLink ((BluetoothSocket)socket);

			if (socket is AndroidTCPSocket)
			{
				if (args.Length < 3)
					throw new ArgumentException ("A TCP data link needs the address and port.");
				Socket tcp = ((AndroidTCPSocket)socket).Socket;
				tcp.Connect (Convert.ToString (args [1], CultureInfo.InvariantCulture), Convert.ToInt32 (args [2], CultureInfo.InvariantCulture));
				return new SocketDataLink (tcp);
			}

			if (socket is AndroidLocalSocket)
			{
				if (args.Length < 2)
					throw new ArgumentException ("A local data link needs the socket name.");
				AndroidLocalSocket local = (AndroidLocalSocket)socket;
				local.Connect ((string)args [1]);
				return new SocketDataLink (local.Socket);
			}

			throw new ArgumentException ("No data link can be made from " + (socket == null ? "null" : socket.GetType ().Name));
		}

		/// <summary>
		/// Links on Android are made by the connection services from sockets they open; there is
		/// nothing to watch for.
		/// </summary>
		public void StartDataLinkWatcher(params object[] args)
		{
			throw new NotSupportedException ();
		}

		public void StopDataLinkWatcher()
		{
			throw new NotSupportedException ();
		}

		public void SetOnDataLinkCreatedListener(OnDataLinkCreatedListener callback)
		{
			_createdListener = callback;
		}

		public void SetOnDataLinkCreationFailedListener(OnDataLinkCreationFailedListener callback)
		{
			_failedListener = callback;
		}
	}
}

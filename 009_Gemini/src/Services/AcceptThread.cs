/*
 * Listens for incoming Bluetooth RFCOMM connections on one service UUID and hands each accepted
 * socket to a DataTransferThread running on its own thread. InitializeAndRun creates the server
 * socket once and starts Run on a background thread. Run blocks in Accept, in a loop, while the
 * socket exists and the adapter stays enabled. Cancel closes the socket and clears the field,
 * which makes the pending Accept throw and ends the loop.
 */
using System;
using Android.Util;
using Android.Bluetooth;
using Java.Util;
using Gemini.Services;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Gemini.Services
{


	public class AcceptThread
	{
		private const string TAG = "jasper";

		BluetoothServerSocket ServerSocket;
		BluetoothAdapter adapter;
		UUID uuid;

		/// <summary>
		/// A second call while a server socket exists does nothing. If socket creation fails, the
		/// field stays null and no thread is started.
		/// </summary>
		public void InitializeAndRun(UUID uuid)
		{
			if (ServerSocket != null)
			{
				return;
			}
			this.uuid = uuid;
			adapter = BluetoothAdapter.DefaultAdapter;
			BluetoothServerSocket tmp = null;
			try
			{
				Log.Info(TAG, "Creating thread for UUID: " + uuid);
				try
				{
					tmp = adapter.ListenUsingInsecureRfcommWithServiceRecord(TAG, uuid);
				}
				catch (System.Exception e)
				{
					Log.Error(TAG, "Error create RfcommServerSocket " + e);
				}
			}
			catch (System.Exception e)
			{
				_ = e.InnerException;
				Log.Error(TAG, e.Message);
				System.Console.WriteLine(e);
				System.Console.Write(e.StackTrace);
			}
			ServerSocket = tmp;

			if (ServerSocket != null)
			{
				new Thread(new ThreadStart(Run)).Start();
			}
		}

		public void Run()
		{
			if (ServerSocket == null)
			{
				Log.Info(TAG, "Server socket is null - something went wrong with Bluetooth stack initialization?");
				return;
			}
			// An Accept failure while the socket is still set just loops and accepts again; only a
			// null socket or a disabled adapter ends the loop.
			while (ServerSocket != null && adapter.IsEnabled)
			{
				try
				{
					Log.Info(TAG, "Opening new server socket UUID: " + uuid);
					BluetoothSocket socket = ServerSocket.Accept();
					try
					{
						Log.Info(TAG, "Got connection from client.  Spawning new data transfer thread.");
						// there is a connection, let's make it a thread.
						new Thread(new ThreadStart(new DataTransferThread(socket).Run)).Start();
					}
					catch (System.Exception e)
					{
						Log.Error(TAG, e.ToString());
					}
				}
				catch (System.Exception)
				{
					Log.Info(TAG, "Server socket was closed - likely due to cancel method on server thread");
				}
			}
			if (ServerSocket != null)
			{
				Cancel();
			}
		}

		public void Cancel()
		{
			try
			{
				Log.Info(TAG, "Trying to close the server socket");
				ServerSocket.Close();
				ServerSocket = null; // force it to stop.
			}
			catch (System.Exception e)
			{
				Log.Error(TAG, e.ToString());
			}
		}

	}



}

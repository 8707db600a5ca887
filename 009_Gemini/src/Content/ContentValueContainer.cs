/*
 * Wraps an Android ContentValues so the rest of the program can read and write key-value pairs
 * through IContentValuesAndroid without handling the Android type. Every getter, Put overload and
 * key operation forwards straight to the one wrapped instance, which callers can also reach
 * through AndroidContentValues. The container owns that instance, because disposing the container
 * disposes it, so neither the container nor the exposed object should be used afterwards.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Database;
using Android.Net;

using CommonServiceLocator;

using Gemini.Services;

namespace Gemini.Content
{
	public class ContentValueContainer : IContentValuesAndroid
	{
		/// <summary>
		/// Assigned once in the constructor and never replaced. The constructor accepts whatever it
		/// is given, including null; Dispose tolerates null, but every forwarding member would then
		/// throw.
		/// </summary>
		protected internal readonly ContentValues m_AndroidContentValues;
        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private volatile bool m_IsDisposed;

		public ContentValueContainer (ContentValues androidContentValues)
		{
			this.m_AndroidContentValues = androidContentValues;
		}

		/// <summary>
		/// Returns the same instance the container writes to, not a copy, so changes made through
		/// either one show up in the other.
		/// </summary>
		public ContentValues AndroidContentValues 
		{
			get { return this.m_AndroidContentValues; }
		}
		
		
		public bool GetAsBoolean (string key)
		{
			return this.m_AndroidContentValues.GetAsBoolean (key);
		}
		
		public sbyte GetAsByte (string key)
		{
			return this.m_AndroidContentValues.GetAsByte (key);
		}
		
		public byte[] GetAsByteArray (string key)
		{
			return this.m_AndroidContentValues.GetAsByteArray (key);
		}
		
		public double GetAsDouble (string key)
		{
			return this.m_AndroidContentValues.GetAsDouble (key);
		}
		
		public float GetAsFloat (string key)
		{
			return this.m_AndroidContentValues.GetAsFloat (key);
		}
		
		public int GetAsInteger (string key)
		{
			return this.m_AndroidContentValues.GetAsInteger (key);
		}
		
		public long GetAsLong (string key)
		{
			return this.m_AndroidContentValues.GetAsLong (key);
		}
		
		public short GetAsShort (string key)
		{
			return this.m_AndroidContentValues.GetAsShort (key);
		}
		
		public string GetAsString (string key)
		{
			return this.m_AndroidContentValues.GetAsString (key);
		}
		
		public void Put (string key, bool value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, sbyte value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, byte[] value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, short value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, int value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, long value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, float value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, double value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Put (string key, string value)
		{
			this.m_AndroidContentValues.Put (key, value);
		}
		
		public void Clear ()
		{
			this.m_AndroidContentValues.Clear ();
		}
		
		
		public bool ContainsKey (string key)
		{
			return this.m_AndroidContentValues.ContainsKey (key);
		}
		
		public ICollection<string> KeySet ()
		{
			return this.m_AndroidContentValues.KeySet ();
		}
		
		public void Remove (string key)
		{
			this.m_AndroidContentValues.Remove (key);
		}
		
		public int Size ()
		{
			return this.m_AndroidContentValues.Size ();
		}

		#region IDisposable implementation

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			// Runs the release path with disposing set to true; a repeat call does nothing because
			// of the flag.
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.m_IsDisposed)
				return;
			// The flag is set before the release is tried, so a release that throws is not
			// attempted again on a later call.
			this.m_IsDisposed = true;

			// Only when disposing is true is the wrapped ContentValues released. A failure there
			// is caught and logged through the ILogger from the service locator instead of leaving
			// Dispose.
			if (disposing)
			{
				try
				{
					if (this.m_AndroidContentValues != null)
					{
                        this.m_AndroidContentValues.Dispose();
					}
				}
				catch (Exception)
				{
                    ServiceLocator.Current.GetInstance<ILogger>().Error("dispose of ICursor threw an exception");
				}
			}
		}
	
		#endregion
	}
}

/*
 * Wraps an Android ICursor so query results can be walked and read through IDataCursorAndroid.
 * Properties, column readers and Move calls all forward to the single wrapped cursor, so positions
 * and column indexes follow the Android cursor's own rules. The raw cursor stays reachable through
 * AndroidCursor. Dispose closes the cursor if it is still open and then disposes it, so the
 * wrapper owns the cursor's lifetime.
 */
using System;
using System.Text;

using Android.Database;

using CommonServiceLocator;

using Gemini.Content;
using Gemini.Services;

namespace Gemini.DataAccess
{
    public class DataCursor : IDataCursorAndroid
	{
		/// <summary>
		/// Set once in the constructor. AndroidCursor hands out this same reference, so closing the
		/// cursor elsewhere also closes it for this wrapper.
		/// </summary>
		protected internal readonly ICursor	m_AndroidCursor;
        private volatile bool m_IsDisposed;

		public DataCursor (ICursor androidCursor)
		{
			this.m_AndroidCursor = androidCursor;
		}

		public int ColumnCount
		{
			get { return this.m_AndroidCursor.ColumnCount; }
		}
		
		public int Count
		{
			get { return this.m_AndroidCursor.Count; }
		}
		
		public bool IsAfterLast
		{
			get { return this.m_AndroidCursor.IsAfterLast; }
		}
		
		public bool IsBeforeFirst
		{
			get { return this.m_AndroidCursor.IsBeforeFirst; }
		}
		
		public bool IsClosed
		{
			get { return this.m_AndroidCursor.IsClosed; }
		}
		
		public bool IsFirst
		{
			get { return this.m_AndroidCursor.IsFirst; }
		}
		
		public bool IsLast
		{
			get { return this.m_AndroidCursor.IsLast; }
		}
		
		public int Position
		{
			get { return this.m_AndroidCursor.Position; }
		}
		
		/// <summary>
		/// Closes the cursor without disposing it. A later Dispose sees IsClosed, skips a second
		/// Close, and still disposes the cursor.
		/// </summary>
		public void Close ()
		{
			this.m_AndroidCursor.Close ();
		}
		
		public int GetColumnIndex (string columnName)
		{
			return this.m_AndroidCursor.GetColumnIndex (columnName);
		}
		
		public string GetColumnName (int columnIndex)
		{
			return this.m_AndroidCursor.GetColumnName (columnIndex);
		}
		
		public double GetDouble (int columnIndex)
		{
			return this.m_AndroidCursor.GetDouble (columnIndex);
		}
		
		public float GetFloat (int columnIndex)
		{
			return this.m_AndroidCursor.GetFloat (columnIndex);
		}
		
		public int GetInt (int columnIndex)
		{
			return this.m_AndroidCursor.GetInt (columnIndex);
		}
		
		public long GetLong (int columnIndex)
		{
			return this.m_AndroidCursor.GetLong (columnIndex);
		}
		
		public short GetShort (int columnIndex)
		{
			return this.m_AndroidCursor.GetShort (columnIndex);
		}
		
		public string GetString (int columnIndex)
		{
			return this.m_AndroidCursor.GetString (columnIndex);
		}
		
		public bool IsNull (int columnIndex)
		{
			return this.m_AndroidCursor.IsNull (columnIndex);
		}
		
		public bool Move (int offset)
		{
			return this.m_AndroidCursor.Move (offset);
		}
		
		public bool MoveToFirst ()
		{
			return this.m_AndroidCursor.MoveToFirst ();
		}
		
		public bool MoveToLast ()
		{
			return this.m_AndroidCursor.MoveToLast ();
		}
		
		public bool MoveToNext ()
		{
			return this.m_AndroidCursor.MoveToNext ();
		}
		
		public bool MoveToPosition (int position)
		{
			return this.m_AndroidCursor.MoveToPosition (position);
		}
		
		public bool MoveToPrevious ()
		{
			return this.m_AndroidCursor.MoveToPrevious ();
		}

		#region IDisposable implementation

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (this.m_IsDisposed)
				return;
			// The flag is set before any release, so a repeat call or a call after a failed
			// release does not try again.
			this.m_IsDisposed = true;

			if (disposing)
			{
				try
				{
					if (this.m_AndroidCursor != null)
					{
						// An open cursor is closed before its disposal. Any exception from either
						// step is logged through the service-located ILogger rather than thrown.
						if (!this.m_AndroidCursor.IsClosed)
						{
							this.m_AndroidCursor.Close();
						}
						this.m_AndroidCursor.Dispose();
					}
				}
				catch (Exception)
				{
					ServiceLocator.Current.GetInstance<ILogger>().Error("dispose of ICursor threw an exception");
				}
			}
		}	
		#endregion

		/// <summary>
		/// Returns the wrapped cursor itself. It must not be used after this wrapper is disposed,
		/// because Dispose closes and disposes it.
		/// </summary>
		public ICursor AndroidCursor {
			get { return this.m_AndroidCursor; }
		}
	}
}

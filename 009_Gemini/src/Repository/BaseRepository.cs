/*
 * Base for repositories that read rows from an Android content provider and turn each row into a
 * T. List and First both go through QueryCursor, which sends the query through the context's
 * ContentResolver using the subclass's SortOrder. Each row is passed to the subclass's
 * CreateFromCursor. The cursor is closed in a finally block whether mapping succeeds or throws.
 * Disposing drops the context reference.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Database;
using Android.Net;
using Uri = Android.Net.Uri;

namespace Gemini.Repository
{
    public abstract class BaseRepository<T> : IBaseRepository<T>, IDisposable
    {
        protected readonly GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
        protected internal Context _context;

        protected BaseRepository(Context context,
            GalaSoft.MvvmLight.Messaging.IMessenger messenger)
        {
            _context = context;
            
            _messenger = messenger;
        }

        /// <summary>
        /// Returns an empty list when the provider gives no cursor. Otherwise MoveToNext steps from
        /// before the first row, so every row is mapped in cursor order.
        /// </summary>
        protected List<T> List(Uri uri, string selection = null, params object[] args)
        {
            var list = new List<T>();
            ICursor cursor = null;

            try
            {
                cursor = QueryCursor(uri, selection, args);
            
                if (cursor == null)
                    return list;
            
                while (cursor.MoveToNext())
                    list.Add(CreateFromCursor(new DataAccess.DataCursor(cursor)));
            }
            finally
            {
                cursor?.Close();
            }
            return list;
        }

        protected internal virtual T First(Uri uri, string selection = null, params object[] args)
        {
            ICursor cursor = null;
            
            try
            {
                cursor = QueryCursor(uri, selection, args);
            
                if (cursor == null)
                    return default(T);
            
                // MoveToFirst is false for an empty result, so no rows gives default(T), which is
                // null for reference types.
                return cursor.MoveToFirst() ? CreateFromCursor(new DataAccess.DataCursor(cursor)) : default(T);
            }
            finally
            {
                if (cursor != null)
                    Framework.Helpers.CursorHelper.CloseAndDisposeCursor(cursor);
            }
        }

        protected internal virtual ICursor QueryCursor(Uri uri, string selection, params object[] args)
        {
            // Selection is a format string, so "_id = {0}" with args 5 becomes "_id = 5". No
            // separate selection arguments are passed to Query.
            var compiledSelection = (selection == null ? null : string.Format(selection, args));
            // A null projection asks the provider for all columns.
            return _context.ContentResolver.Query(uri, null, compiledSelection, null, SortOrder);
        }

        /// <summary>The order List and First query in; null leaves it to the provider.</summary>
        protected virtual string SortOrder => null;

        public abstract T CreateFromCursor(DataAccess.IDataCursor cursor);
        public abstract Content.IContentValues ContentValues(T input);

        private volatile bool _IsDisposed;

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected internal virtual void Dispose(bool disposing)
        {
            if (_IsDisposed)
                return;

            // The flag is set first, so any later call returns early.
            _IsDisposed = true;

            // The finalizer passes false, so only an explicit Dispose clears the context.
            if (!disposing)
                return;

            try
            {
                _context = null;
            }
            catch (Exception)
            {
                LANLADOR.Foundation.Common.Logger.GetLogger().Log("dispose of context threw an exception");
            }
        }

        ~BaseRepository()
        {
            Dispose(false);
        }
    }
}

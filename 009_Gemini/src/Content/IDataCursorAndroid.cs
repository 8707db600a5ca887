/*
 * Data cursor abstraction that exposes the underlying Android cursor and can be disposed.
 */
using System;
using Android.Database;

namespace Gemini.Content
{
    public interface IDataCursorAndroid : Gemini.DataAccess.IDataCursor, IDisposable
    {
        ICursor AndroidCursor { get; }
    }
}

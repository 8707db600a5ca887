/*
 * Converts a cursor row into T and T into IContentValues; disposable.
 */
using Gemini.Content;
using Gemini.DataAccess;
using System;

namespace Gemini.Repository
{
    public interface IBaseRepository<T>:IDisposable
    {
        T CreateFromCursor(IDataCursor cursor);
        IContentValues ContentValues(T input);
    }
}

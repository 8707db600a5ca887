/*
 * Content values abstraction that exposes the underlying Android ContentValues and can be
 * disposed.
 */
using System;
using Android.Content;

namespace Gemini.Content
{
    public interface IContentValuesAndroid : IContentValues, IDisposable
    {
        ContentValues AndroidContentValues { get; }
    }
}

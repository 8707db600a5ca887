/*
 * Event contract for adapters that report the item a user selected.
 */
using System;

namespace Gemini.Adapters
{
    public interface IAdapterItemSelected<T>
    {
        event EventHandler<T> ItemSelected;
    }
}

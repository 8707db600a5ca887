/*
 * Event contract for adapters that raise edit and delete requests for an item.
 */
using System;

namespace Gemini.Adapters
{
    public interface ISwipeActions<T>
    {
        event EventHandler<T> EditItemClicked;
        event EventHandler<T> DeleteItemClicked;
    }
}

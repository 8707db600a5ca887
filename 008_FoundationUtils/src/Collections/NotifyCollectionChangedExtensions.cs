using System;
using System.Collections.Generic;

namespace Foundation.Utils.Collections
{
    #region Interfaces

    /// <summary>
    /// Event handler specific to <see cref="NotifyCollectionChangedEventArgs{T}"/>
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">a <see cref="NotifyCollectionChangedEventArgs{T}"/> instance (or subclass).</param>
    /// <seealso cref="NotifyCollectionChangedEventArgs{T}"/>
    /// <seealso cref="INotifyCollectionChanged{T}"/>
    public delegate void NotifyCollectionChangedEventHandler<T>(Object sender, NotifyCollectionChangedEventArgs<T> e);
    
    /// <summary>
    /// Typed counterpart of INotifyCollectionChanged; it does not inherit it, so standard bindings
    /// will not see these events.
    /// </summary>
    public interface INotifyCollectionChanged<T>
    {
        event NotifyCollectionChangedEventHandler<T> CollectionChanged;
    }

    #endregion
    #region Extension Methods

    /// <summary>
    /// Convenience Dictionary Extension class...
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Convenience subscript method for the Dictionary class: update any available (Key =&gt; Value) and 
        /// if there is no coorelated value, simply add it...
        /// </summary>
        /// <param name="dictionary"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="U"></typeparam>
        public static void AddOrUpdateEntry<T,U>(this IDictionary<T,U> dictionary, T key, U value)
        {
            // Two lookups; the indexer alone would also add a missing key, so this branch shows
            // intent rather than being required. A null key throws for Dictionary<T,U>.
            if(dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                // Cannot hit a duplicate key unless another thread adds the key between the check
                // and this call; the method takes no lock.
                dictionary.Add(key: key, value: value);
            }
        }
    }

    #endregion 
}

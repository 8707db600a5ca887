/*
 * Keeps key-value pairs in an in-memory dictionary and answers data requests synchronously on the
 * caller's thread. SetData stores a value and reports it back, and GetData reports the stored
 * value.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Olts
{
    /// <summary>
    /// Class to make it easier to test PersistentIDs over OLTSEngine
    /// </summary>
    public class EmulatedDataSource : IDataSource
    {
        /// <summary>
        /// Starts empty and lives as long as the instance, so a key must be set before GetData
        /// reads it.
        /// </summary>
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        public EmulatedDataSource() : base()
        {
            
        }

        public void GetData(string key, OnDataChangedListener callback, OnErrorListener error)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            // For a key that was never set, the indexer throws KeyNotFoundException before the
            // callback runs.
            callback.Invoke(key, dictionary[key]);
        }

        public void SetData(string key, string value, OnDataChangedListener callback, OnErrorListener error)
        {
            if (callback == null)
            {
                throw new ArgumentNullException(nameof(callback));
            }

            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            dictionary[key] = value;
            callback.Invoke(key, dictionary[key]);
        }
    }
}

/*
 * Holds a keyed set of typed values that repositories build from a model through their
 * ContentValues methods. Each primitive type has a getter and a Put overload; the single-byte pair
 * uses sbyte, so it covers -128 to 127. It can also list, check, remove and count its keys, and it
 * is disposable.
 */
using System;
using System.Collections.Generic;

namespace Gemini.Content
{
    public interface IContentValues:IDisposable
    {
        bool GetAsBoolean(string key);
        sbyte GetAsByte(string key);
        byte[] GetAsByteArray(string key);
        double GetAsDouble(string key);
        float GetAsFloat(string key);
        int GetAsInteger(string key);
        long GetAsLong(string key);
        short GetAsShort(string key);
        string GetAsString(string key);

        void Put(string key, bool value);
        void Put(string key, sbyte value);
        void Put(string key, byte[] value);
        void Put(string key, short value);
        void Put(string key, int value);
        void Put(string key, long value);
        void Put(string key, float value);
        void Put(string key, double value);
        void Put(string key, string value);

        void Clear();
        bool ContainsKey(string key);
        ICollection<string> KeySet();
        void Remove(string key);
        int Size();
    }
}

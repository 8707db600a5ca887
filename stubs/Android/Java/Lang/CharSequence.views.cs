// Stands in for Mono.Android's Java.Lang.ICharSequence and Java.Lang.String: text as the view APIs pass it
// (page titles, filter constraints, text watchers).
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject, IEnumerable<char>
    {
        char CharAt(int index);
        int Length();
        ICharSequence SubSequenceFormatted(int start, int end);
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? "";
        }

        public char CharAt(int index)
        {
            return _value[index];
        }

        public int Length()
        {
            return _value.Length;
        }

        public ICharSequence SubSequenceFormatted(int start, int end)
        {
            // Out-of-range bounds throw .NET's ArgumentOutOfRangeException here, not Java's
            // IndexOutOfBoundsException; CharAt likewise throws IndexOutOfRangeException.
            return new String(_value.Substring(start, end - start));
        }

        public IEnumerator<char> GetEnumerator()
        {
            return _value.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            var other = obj as String;
            return other != null && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

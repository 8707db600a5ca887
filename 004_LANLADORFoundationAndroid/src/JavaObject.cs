/*
 * Holds a .NET value of any type inside a Java.Lang.Object subclass, set once at construction.
 */
using System;


namespace LANLADOR.Foundation.Android
{
    public class JavaObject<T> : Java.Lang.Object
    {
        public JavaObject(T obj)
        {
            Value = obj;
        }

        public T Value { get; private set; }
    }
}

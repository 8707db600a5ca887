// Stands in for Mono.Android's JNI layer: [Register], the peer members of generated bindings and JNIEnv's handle
// table. A handle names a managed value (a string, an array, an instance's field store); local ones are freed
// by DeleteLocalRef or by a read that takes them over (TransferLocalRef).
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Interop;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Enum)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public static class JNIEnv
    {
        private static readonly object s_lock = new object();
        private static readonly Dictionary<IntPtr, object> s_handles = new Dictionary<IntPtr, object>();
        private static long s_next;

        private static IntPtr Add(object value)
        {
            lock (s_lock)
            {
                var handle = new IntPtr(++s_next);
                s_handles[handle] = value;
                return handle;
            }
        }

        internal static IntPtr NewLocalRef(object value) { return Add(value); }
        /// <summary>
        /// In this stub a global reference is an ordinary table entry, just like a local one, and
        /// DeleteLocalRef removes it too. JNI keeps global and local references apart.
        /// </summary>
        internal static IntPtr NewGlobalRef(object value) { return Add(value); }

        internal static object Target(IntPtr handle)
        {
            lock (s_lock)
            {
                object value;
                return handle != IntPtr.Zero && s_handles.TryGetValue(handle, out value) ? value : null;
            }
        }

        /// <summary>The field store of an instance created through StartCreateInstance.</summary>
        internal static Dictionary<string, object> Fields(IntPtr handle)
        {
            return Target(handle) as Dictionary<string, object> ?? throw new InvalidOperationException("The object has no Java peer.");
        }

        private static object Take(IntPtr handle, JniHandleOwnership transfer)
        {
            object value = Target(handle);
            if (transfer == JniHandleOwnership.TransferLocalRef)
                DeleteLocalRef(handle);
            return value;
        }

        /// <summary>
        /// This stub frees an entry only when it is removed here. The table otherwise grows with
        /// every handle made, and an unknown or zero handle is ignored.
        /// </summary>
        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (s_lock)
            {
                s_handles.Remove(handle);
            }
        }

        public static IntPtr NewString(string text)
        {
            return text == null ? IntPtr.Zero : Add(text);
        }

        public static string GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            return (string)Take(handle, transfer);
        }

        public static IntPtr NewArray(string[] array)
        {
            return array == null ? IntPtr.Zero : Add(array.ToArray());
        }

        public static void CopyArray(IntPtr source, string[] destination)
        {
            ((string[])Target(source)).CopyTo(destination, 0);
        }
    }

    public static class JavaArray<T>
    {
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var array = (T[])Take(handle, transfer);
            return array == null ? null : new List<T>(array);
        }

        public static IntPtr ToLocalJniHandle(IList<T> value)
        {
            return value == null ? IntPtr.Zero : JNIEnv.NewLocalRef(value.ToArray());
        }

        private static object Take(IntPtr handle, JniHandleOwnership transfer)
        {
            object value = JNIEnv.Target(handle);
            if (transfer == JniHandleOwnership.TransferLocalRef)
                JNIEnv.DeleteLocalRef(handle);
            return value;
        }
    }
}

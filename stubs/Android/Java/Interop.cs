// Stands in for Java.Interop's peer members: there is no Java VM here, so a "Java instance" is a field store kept
// in the JNI handle table (Android.Runtime.JNIEnv), and the generated bindings' fields are read and written there.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Interop
{
    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        public JniArgumentValue(IntPtr value)
        {
            Value = value;
        }

        public IntPtr Value { get; }
    }

    public sealed class JniType
    {
        internal JniType(string name)
        {
            Name = name;
            PeerReference = new JniObjectReference(JNIEnv.NewGlobalRef(this));
        }

        public string Name { get; }

        public JniObjectReference PeerReference { get; }
    }

    /// <summary>The fields and constructors of one bound Java class.</summary>
    public class JniPeerMembers
    {
        private readonly Dictionary<string, object> _statics = new Dictionary<string, object>();

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerType = new JniType(jniPeerTypeName);
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods();
            InstanceFields = new JniFields(self => JNIEnv.Fields(self.Handle));
            StaticFields = new JniFields(self => _statics);
        }

        public JniType JniPeerType { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniFields InstanceFields { get; }
        public JniFields StaticFields { get; }
    }

    public sealed class JniInstanceMethods
    {
        /// <summary>Makes the new instance's (empty) field store; the constructor arguments have no Java side to reach.</summary>
        public unsafe JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters)
        {
            return new JniObjectReference(JNIEnv.NewGlobalRef(new Dictionary<string, object>()));
        }

        public unsafe void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters)
        {
        }
    }

    /// <summary>Field values by their JNI id ("name.signature"); an unset field reads as its default, as in Java.</summary>
    public sealed class JniFields
    {
        private readonly Func<Java.Lang.Object, Dictionary<string, object>> _store;

        internal JniFields(Func<Java.Lang.Object, Dictionary<string, object>> store)
        {
            _store = store;
        }

        private T Get<T>(string encodedMember, Java.Lang.Object self)
        {
            object value;
            return _store(self).TryGetValue(encodedMember, out value) ? (T)value : default(T);
        }

        public JniObjectReference GetObjectValue(string encodedMember, Java.Lang.Object self = null)
        {
            object value = Get<object>(encodedMember, self);
            return new JniObjectReference(value == null ? IntPtr.Zero : JNIEnv.NewLocalRef(value));
        }

        public bool GetBooleanValue(string encodedMember, Java.Lang.Object self = null) { return Get<bool>(encodedMember, self); }
        public short GetInt16Value(string encodedMember, Java.Lang.Object self = null) { return Get<short>(encodedMember, self); }
        public int GetInt32Value(string encodedMember, Java.Lang.Object self = null) { return Get<int>(encodedMember, self); }

        public void SetValue(string encodedMember, Java.Lang.Object self, JniObjectReference value) { _store(self)[encodedMember] = JNIEnv.Target(value.Handle); }
        public void SetValue(string encodedMember, Java.Lang.Object self, bool value) { _store(self)[encodedMember] = value; }
        public void SetValue(string encodedMember, Java.Lang.Object self, short value) { _store(self)[encodedMember] = value; }
        public void SetValue(string encodedMember, Java.Lang.Object self, int value) { _store(self)[encodedMember] = value; }
        public void SetValue(string encodedMember, JniObjectReference value) { SetValue(encodedMember, null, value); }
        public void SetValue(string encodedMember, bool value) { SetValue(encodedMember, null, value); }
        public void SetValue(string encodedMember, short value) { SetValue(encodedMember, null, value); }
        public void SetValue(string encodedMember, int value) { SetValue(encodedMember, null, value); }
    }
}

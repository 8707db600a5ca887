/*
 * Exposes a Java class registered as me/lordatix/sdk/config/ElveRo to managed code through the
 * Android JNI bridge, with a platform string and an integer constant. The static _members table is
 * shared by the handle properties and both constructors, which use it to find the Java class and
 * its no-argument constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config
{

    [Register("me/lordatix/sdk/config/ElveRo", DoNotGenerateAcw = true)]
    public class ElveRo : Java.Lang.Object
    {
        /// <summary>
        /// Built once for the type, and every JNI lookup in this class goes through it, so its
        /// class path must match the Register attribute above.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("me/lordatix/sdk/config/ElveRo", typeof(ElveRo));

        [Register("PLATFORM_CODE")]
        public const string PlatformCode = "android";

        /// <summary>
        /// As a C# const, 1040 is copied into calling assemblies at build time, so a change here
        /// reaches callers only after they are rebuilt.
        /// </summary>
        [Register("VERSION_CODE")]
        public const int VersionCode = 1040;

        internal static IntPtr class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected override Type ThresholdType
        {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Used by the runtime to wrap a Java object that already exists; transfer says whether
        /// this wrapper takes over that reference.
        /// </summary>
        protected ElveRo(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Register(".ctor", "()V", "")]
        public unsafe ElveRo() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A subclass may already have bound a Java object; returning here keeps a second one
            // from being created.
            if (Handle != IntPtr.Zero)
                return;

            JniObjectReference instance = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
            SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
        }
    }
}

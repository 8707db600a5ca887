/*
 * Binds a Java class describing where registration data is kept in external storage: a directory
 * read from a Java static field at run time, and file names held as C# constants. Putting
 * ExternalStorageFileEnterprisePrefix in front of a file name turns registration.id into
 * enterprise.registration.id. The other members follow the JNI class lookup and construction
 * pattern.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config
{
   [Register("me/lordatix/sdk/config/LordatixStorage", DoNotGenerateAcw = true)]
   public class PushyStorage : Java.Lang.Object
    {
        internal static readonly JniPeerMembers _members = new XAPeerMembers("me/lordatix/sdk/config/LordatixStorage", typeof(PushyStorage));

        [Register("EXTERNAL_STORAGE_DIRECTORY")]
        public static string ExternalStorageDirectory
        {
            get
            {
                // The directory is a static field rather than a constant, so it is read through
                // JNI with the String signature on every access.
                var value = _members.StaticFields.GetObjectValue("EXTERNAL_STORAGE_DIRECTORY.Ljava/lang/String;");
                // GetString copies the Java string into a managed string and releases the local
                // reference; a null Java value gives null.
                return JNIEnv.GetString(value.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

            /// <summary>
            /// These file names are compile-time constants, so callers that use them keep the
            /// values they were built with.
            /// </summary>
            [Register("EXTERNAL_STORAGE_AUTH_KEY_FILE")]
            public const string ExternalStorageAuthKeyFile = "registration.key";

            [Register("EXTERNAL_STORAGE_FILE_ENTERPRISE_PREFIX")]
            public const string ExternalStorageFileEnterprisePrefix = "enterprise.";
            [Register("EXTERNAL_STORAGE_TOKEN_FILE")]
            public const string ExternalStorageTokenFile = "registration.id";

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

        protected PushyStorage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Register(".ctor", "()V", "")]
        public unsafe PushyStorage() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A handle that is already set means a subclass created the Java object, so nothing
            // more is done here.
            if (Handle != IntPtr.Zero)
                return;

            JniObjectReference instance = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
            SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
        }
    }
}

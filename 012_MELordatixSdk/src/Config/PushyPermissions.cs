/*
 * Reads the Java static string array REQUIRED_MANIFEST_PERMISSIONS from
 * me/lordatix/sdk/config/LordatixPermissions and hands it to managed callers as a list. Every
 * member relies on the static _members table, which resolves the Java class for field reads,
 * handle lookups and the no-argument constructor.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config {
	[Register("me/lordatix/sdk/config/LordatixPermissions", DoNotGenerateAcw = true)]
	public class PushyPermissions : Java.Lang.Object {
	        internal static readonly JniPeerMembers _members = new XAPeerMembers("me/lordatix/sdk/config/LordatixPermissions", typeof(PushyPermissions));

	        // List of permissions the app must have in order to use the SDK
	        [Register("REQUIRED_MANIFEST_PERMISSIONS")]
	        public static IList<String> RequiredManifestPermissions {
	            // Each read fetches the field through JNI again and builds a new managed list, so
	            // code that reads it in a loop can keep the result.
	            get {
	                // The lookup string joins the field name and its JNI type signature with a
	                // dot, and "[Ljava/lang/String;" means String[]; if this does not match the
	                // Java declaration, the lookup fails at run time.
	                var value = _members.StaticFields.GetObjectValue("REQUIRED_MANIFEST_PERMISSIONS.[Ljava/lang/String;");
	                // TransferLocalRef gives the local reference from GetObjectValue to the
	                // conversion, which then releases it.
	                return JavaArray<String>.FromJniHandle(value.Handle, JniHandleOwnership.TransferLocalRef);
	            }
	        }

	        internal static IntPtr class_ref {
	            get { return _members.JniPeerType.PeerReference.Handle; }
	        }

	        public override JniPeerMembers JniPeerMembers {
	            get { return _members; }
	        }

	        protected override IntPtr ThresholdClass {
	            get { return _members.JniPeerType.PeerReference.Handle; }
	        }

	        protected override Type ThresholdType {
	            get { return _members.ManagedPeerType; }
	        }

	        protected PushyPermissions(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {
	        }

	        [Register(".ctor", "()V", "")]
	        public unsafe PushyPermissions() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) {
	            // This skips creating a Java object when a subclass has already set a handle;
	            // otherwise the start, set and finish steps run in that order.
	            if (Handle != IntPtr.Zero)
	                return;

	            JniObjectReference instance = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
	            SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
	            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
	        }
	    }
}

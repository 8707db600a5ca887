/*
 * Binds a Java request object that carries an Auth string, a Token string and a Topics string
 * array, and is built from a topic array and a device credentials object. Each property converts
 * on every access between .NET strings or lists and Java strings or String[] arrays, reading and
 * writing the Java field over JNI. The constructor marshals its managed array into a Java array,
 * passes both arguments to the Java constructor, then copies the array contents back into the
 * caller's array and releases the JNI references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Model.Api {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubRequest']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/model/api/LordatixPubSubRequest", DoNotGenerateAcw=true)]
	public class PushyPubSubRequest : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubRequest']/field[@name='auth']"
		[Register ("auth")]
		public string Auth {
			// Copies the Java string into a .NET string and frees the local reference that
			// GetObjectValue returned.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("auth.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The Java string made here is a local reference; the finally block deletes it
				// after the field has taken its own reference, whether or not SetValue throws.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("auth.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubRequest']/field[@name='token']"
		[Register ("token")]
		public string Token {
			// Same conversion as Auth: a fresh JNI read and copy on each access.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("token.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The token is copied into a new Java string, so later changes to the .NET string
				// do not reach the field.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("token.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubRequest']/field[@name='topics']"
		[Register ("topics")]
		public IList<string> Topics {
			get {
				// __id joins the field name with the JNI descriptor for a java.lang.String array.
				const string __id = "topics.[Ljava/lang/String;";
			
				try {
					// FromJniHandle turns the Java String[] in the field into a managed list and,
					// under TransferLocalRef, releases the local reference it was given.
					return global::Android.Runtime.JavaArray<string>.FromJniHandle (_members.InstanceFields.GetObjectValue (__id, this).Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			set {
				const string __id = "topics.[Ljava/lang/String;";
			
				// ToLocalJniHandle builds a Java String[] from the list as a local reference,
				// which the finally block deletes once the field holds its own reference.
				var native_value = global::Android.Runtime.JavaArray<string>.ToLocalJniHandle (value);
				try {
					_members.InstanceFields.SetValue (__id, this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected PushyPubSubRequest (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/model/api/LordatixPubSubRequest", typeof (PushyPubSubRequest));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubRequest']/constructor[@name='PushyPubSubRequest' and count(parameter)=2 and parameter[1][@type='java.lang.String[]'] and parameter[2][@type='me.pushy.sdk.model.PushyDeviceCredentials']]"
		[Register (".ctor", "([Ljava/lang/String;Lme/lordatix/sdk/model/LordatixDeviceCredentials;)V", "")]
		public unsafe PushyPubSubRequest (string[] p0, global::ME.Pushy.Sdk.Model.PushyDeviceCredentials p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means a Java object is already bound, so the arguments are not
			// marshalled at all.
			if (Handle != IntPtr.Zero)
				return;

			// NewArray copies p0 into a new Java String[] held as a local reference.
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			try {
				// Space for the two JNI arguments, the array and the credentials, is taken on the
				// stack for the duration of the constructor calls.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_p0);
				// A null p1 is passed as a null Java reference instead of reading a Handle from
				// it.
				__args [1] = new JniArgumentValue ((p1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
				// The signature string must match the Java constructor exactly, including the JNI
				// form of the credentials class, or the constructor lookup fails.
				var __r = _members.InstanceMethods.StartCreateInstance ("([Ljava/lang/String;Lme/lordatix/sdk/model/LordatixDeviceCredentials;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("([Ljava/lang/String;Lme/lordatix/sdk/model/LordatixDeviceCredentials;)V", this, __args);
			} finally {
				if (p0 != null) {
					// CopyArray writes the Java array's elements back into p0, so a change the
					// Java constructor made to the array reaches the caller's array; the local
					// reference is then deleted.
					JNIEnv.CopyArray (native_p0, p0);
					JNIEnv.DeleteLocalRef (native_p0);
					// KeepAlive holds p0 and p1 reachable until this point, so p1's handle passed
					// in __args stays valid through the JNI calls above.
					global::System.GC.KeepAlive (p0);
					global::System.GC.KeepAlive (p1);
				}
			}
		}

	}
}

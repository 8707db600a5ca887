/*
 * Binds a Java result object with three string fields, Auth, Error and Token, each copied between
 * Java and .NET strings over JNI on every property access. No managed copy is kept, so a value
 * written by Java code is seen by the next managed read and the reverse. Instances come from the
 * no-argument constructor or from wrapping an existing Java object.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Model.Api {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationResponse']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/model/api/LordatixRegistrationResponse", DoNotGenerateAcw=true)]
	public class PushyRegistrationResponse : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationResponse']/field[@name='auth']"
		[Register ("auth")]
		public string Auth {
			// GetString copies the Java string into a .NET string and, under TransferLocalRef,
			// frees the local reference from GetObjectValue.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("auth.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// NewString makes a local Java string; once SetValue stores it the field keeps its
				// own reference, so the finally block can delete the local one.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("auth.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationResponse']/field[@name='error']"
		[Register ("error")]
		public string Error {
			// Same read path as Auth, with the field id error.Ljava/lang/String;.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("error.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The local reference is deleted in finally, so it is released even when SetValue
				// throws.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("error.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationResponse']/field[@name='token']"
		[Register ("token")]
		public string Token {
			// A fresh JNI read and string copy on each access; repeated reads allocate a new .NET
			// string each time.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("token.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The field gets a Java copy of value, so later changes to the .NET string do not
				// reach it.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("token.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		/// <summary>
		/// JNI handle of the bound Java class.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Marks this exact Java class, so calls from a managed subclass can be told apart from
		/// calls on this type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer decides ownership of javaReference.
		/// </summary>
		protected PushyRegistrationResponse (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/model/api/LordatixRegistrationResponse", typeof (PushyRegistrationResponse));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationResponse']/constructor[@name='PushyRegistrationResponse' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyRegistrationResponse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips construction when a Java object is already bound.
			if (Handle != IntPtr.Zero)
				return;

			// Creates the Java object through its no-argument constructor; SetHandle takes the
			// local reference before FinishCreateInstance completes the object.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

/*
 * Binds a Java result object with an Error string and a Success flag, each read and written over
 * JNI on every property access. The managed wrapper keeps no copy of either field, so a value set
 * by Java code is seen by the next managed read and the reverse. A new object can be created
 * through the no-argument constructor or an existing Java object can be wrapped.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Model.Api {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyAuthResponse']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/model/api/LordatixAuthResponse", DoNotGenerateAcw=true)]
	public class PushyAuthResponse : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyAuthResponse']/field[@name='error']"
		[Register ("error")]
		public string Error {
			// GetObjectValue yields a local reference to the Java string; GetString copies it into
			// a .NET string and, under TransferLocalRef, frees that local reference.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("error.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// NewString makes a Java copy of value as a local reference; once SetValue stores
				// it the field holds its own reference, so the finally block deletes the local
				// one, even when SetValue throws, keeping the JNI local reference table from
				// filling.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("error.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyAuthResponse']/field[@name='success']"
		[Register ("success")]
		public bool Success {
			get {
				// success.Z names the field with the JNI descriptor for boolean.
				var __v = _members.InstanceFields.GetBooleanValue ("success.Z", this);
				return __v;
			}
			set {
				// Writes the Java field directly; there is no managed backing value.
				_members.InstanceFields.SetValue ("success.Z", this, value);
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

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer decides ownership of javaReference.
		/// </summary>
		protected PushyAuthResponse (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/model/api/LordatixAuthResponse", typeof (PushyAuthResponse));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyAuthResponse']/constructor[@name='PushyAuthResponse' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyAuthResponse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creating a Java object when this wrapper is already bound to one.
			if (Handle != IntPtr.Zero)
				return;

			// Builds the Java object through its no-argument constructor and hands the returned
			// local reference to SetHandle.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

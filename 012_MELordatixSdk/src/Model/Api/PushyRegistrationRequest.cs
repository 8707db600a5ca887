/*
 * Binds a Java request object with three string fields, App, AppId and Platform, and an int field,
 * Sdk. Every property access crosses JNI: strings are copied between .NET and Java on each get and
 * set, and Sdk is read or written as a raw Java int. Callers create an empty object through the
 * no-argument constructor and then fill the fields through the setters, or wrap an existing Java
 * object.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Model.Api {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationRequest']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/model/api/LordatixRegistrationRequest", DoNotGenerateAcw=true)]
	public class PushyRegistrationRequest : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationRequest']/field[@name='app']"
		[Register ("app")]
		public string App {
			// Copies the Java string into a new .NET string and frees the local reference that
			// GetObjectValue returned.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("app.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// NewString copies value into a Java string held as a local reference; the finally
				// block deletes that reference after the field has stored its own, so repeated
				// sets do not build up local references.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("app.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationRequest']/field[@name='appId']"
		[Register ("appId")]
		public string AppId {
			// Same string conversion as App, with the field id appId.Ljava/lang/String; naming the
			// Java field and its type.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("appId.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The field receives a copy, so later changes to the .NET string do not reach the
				// Java object.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("appId.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationRequest']/field[@name='platform']"
		[Register ("platform")]
		public string Platform {
			// A fresh JNI read on every access; no value is cached in this wrapper.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("platform.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// Deletes the local reference in finally so it is released even when SetValue
				// throws.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("platform.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationRequest']/field[@name='sdk']"
		[Register ("sdk")]
		public int Sdk {
			// sdk.I names a Java int field; values outside the 32-bit int range cannot be stored.
			get {
				var __v = _members.InstanceFields.GetInt32Value ("sdk.I", this);
				return __v;
			}
			// Writes the Java field directly; there is no managed backing value.
			set {
				_members.InstanceFields.SetValue ("sdk.I", this, value);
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
		/// Marks this exact Java class, so the base class can tell a managed subclass's calls from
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
		protected PushyRegistrationRequest (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/model/api/LordatixRegistrationRequest", typeof (PushyRegistrationRequest));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyRegistrationRequest']/constructor[@name='PushyRegistrationRequest' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyRegistrationRequest () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips construction when a Java object is already bound.
			if (Handle != IntPtr.Zero)
				return;

			// Creates the Java object through its no-argument constructor, so every field starts
			// with the Java default until a setter is called.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

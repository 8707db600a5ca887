/*
 * Binds a Java result object with an Error string and a Success flag, each read from or written to
 * the Java field over JNI on every property access. No managed copy is kept, so managed and Java
 * code see the same values. Instances come from the no-argument constructor or from wrapping an
 * existing Java object.
 */
using System;
using System.Text;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Model.Api {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubResponse']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/model/api/LordatixPubSubResponse", DoNotGenerateAcw=true)]
	public class PushyPubSubResponse : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubResponse']/field[@name='error']"
		[Register ("error")]
		public string Error {
			// GetString turns the local reference from GetObjectValue into a .NET string and frees
			// that reference because of TransferLocalRef.
			get {
				return global::Android.Runtime.JNIEnv.GetString (_members.InstanceFields.GetObjectValue ("error.Ljava/lang/String;", this).Handle, JniHandleOwnership.TransferLocalRef);
			}
			set {
				// The new Java string is only a local reference; the field keeps its own reference
				// after SetValue, so the finally block deletes the local one, even when SetValue
				// throws.
				IntPtr native_value = global::Android.Runtime.JNIEnv.NewString (value);
				try {
					_members.InstanceFields.SetValue ("error.Ljava/lang/String;", this, new JniObjectReference (native_value));
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubResponse']/field[@name='success']"
		[Register ("success")]
		public bool Success {
			get {
				// Reads the Java boolean named with the .Z descriptor each time; nothing is
				// cached.
				var __v = _members.InstanceFields.GetBooleanValue ("success.Z", this);
				return __v;
			}
			set {
				// Writes the Java field directly, so Java code reading success sees this value at
				// once.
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

		/// <summary>
		/// Managed type that marks this exact binding; a managed subclass compares against it to
		/// choose how calls are dispatched.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer decides ownership of javaReference.
		/// </summary>
		protected PushyPubSubResponse (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/model/api/LordatixPubSubResponse", typeof (PushyPubSubResponse));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.model.api']/class[@name='PushyPubSubResponse']/constructor[@name='PushyPubSubResponse' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyPubSubResponse () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips construction when a Java object is already bound.
			if (Handle != IntPtr.Zero)
				return;

			// Creates the Java object through its no-argument constructor; SetHandle must take the
			// local reference before FinishCreateInstance runs.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

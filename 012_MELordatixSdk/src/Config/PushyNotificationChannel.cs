/*
 * Binds a Java configuration class holding three constants, a channel id string, an integer
 * importance and a display name, and lets managed code create or wrap instances of that class. As
 * C# constants, all three are copied into callers at compile time, so callers keep the values they
 * were built with even if the Java class later differs. Construction and wrapping go through the
 * shared _members table.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyNotificationChannel']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/config/LordatixNotificationChannel", DoNotGenerateAcw=true)]
	public class PushyNotificationChannel : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyNotificationChannel']/field[@name='CHANNEL_ID']"
		[Register ("CHANNEL_ID")]
		public const string ChannelId = (string) "lordatix";

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyNotificationChannel']/field[@name='CHANNEL_IMPORTANCE']"
		[Register ("CHANNEL_IMPORTANCE")]
		public const int ChannelImportance = (int) 4;

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyNotificationChannel']/field[@name='CHANNEL_NAME']"
		[Register ("CHANNEL_NAME")]
		public const string ChannelName = (string) "Push Notifications";

		/// <summary>
		/// JNI handle of the Java class, for raw JNI calls made elsewhere.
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
		/// ThresholdClass marks where this binding sits in the Java hierarchy, so the base class
		/// can tell a managed subclass's calls from calls on this type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when a Java object already exists; transfer decides whether this wrapper takes
		/// ownership of javaReference.
		/// </summary>
		protected PushyNotificationChannel (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/config/LordatixNotificationChannel", typeof (PushyNotificationChannel));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyNotificationChannel']/constructor[@name='PushyNotificationChannel' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyNotificationChannel () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means a Java object is already bound, so no second one is made.
			if (Handle != IntPtr.Zero)
				return;

			// StartCreateInstance, SetHandle and FinishCreateInstance must run in this order: the
			// wrapper has to own the new reference before construction is finished.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

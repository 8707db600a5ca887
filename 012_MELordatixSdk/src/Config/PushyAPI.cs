/*
 * Binds a Java configuration class so managed code can read its API endpoint string and integer
 * timeout as C# constants, and create or wrap instances of that class. Because they are C# const
 * fields, both values are copied into each calling assembly at compile time, so a changed value
 * reaches callers only when they are rebuilt. Every other member resolves the Java class and its
 * constructor through the shared _members table.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyAPI']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/config/LordatixAPI", DoNotGenerateAcw=true)]
	public class PushyAPI : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyAPI']/field[@name='ENDPOINT']"
		[Register ("ENDPOINT")]
		public const string Endpoint = (string) "https://api.lordatix.me";

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyAPI']/field[@name='TIMEOUT']"
		[Register ("TIMEOUT")]
		public const int Timeout = (int) 15000;

		/// <summary>
		/// JNI handle of the bound Java class, for code that makes raw JNI calls against it.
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

		protected PushyAPI (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/config/LordatixAPI", typeof (PushyAPI));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyAPI']/constructor[@name='PushyAPI' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyAPI () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero Handle means this wrapper is already bound to a Java object, so a second
			// Java object must not be created.
			if (Handle != IntPtr.Zero)
				return;

			// StartCreateInstance returns a local reference to the new Java object, built with the
			// no-argument constructor whose JNI signature is ()V.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

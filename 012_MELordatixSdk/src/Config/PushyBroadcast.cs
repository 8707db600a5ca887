/*
 * Binds a Java configuration class that holds one string constant, Action, and lets managed code
 * create or wrap its Java instances. Action is a C# const, so each caller keeps the value it was
 * compiled with. The handle, threshold and constructor members all go through the shared _members
 * table.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyBroadcast']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/config/LordatixBroadcast", DoNotGenerateAcw=true)]
	public class PushyBroadcast : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyBroadcast']/field[@name='ACTION']"
		[Register ("ACTION")]
		public const string Action = (string) "lordatix.me";

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the Java.Lang.Object base which Java class and
		/// managed type this binding stands for, so calls made from a managed subclass can be told
		/// apart from calls on this exact type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		protected PushyBroadcast (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/config/LordatixBroadcast", typeof (PushyBroadcast));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyBroadcast']/constructor[@name='PushyBroadcast' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyBroadcast () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// When GetType() is a managed subclass, StartCreateInstance only allocates the Java
			// object, and FinishCreateInstance runs the constructor after SetHandle has bound this
			// wrapper; for this exact class the first call already constructs it.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

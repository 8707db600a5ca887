/*
 * Binds a Java configuration class whose only constant, Tag, is a short string, and lets managed
 * code create or wrap instances of that class. Tag is a C# const and is fixed into callers at
 * compile time. All JNI access goes through _members, keyed by the Java class name.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyLogging']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/config/LordatixLogging", DoNotGenerateAcw=true)]
	public class PushyLogging : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyLogging']/field[@name='TAG']"
		[Register ("TAG")]
		public const string Tag = (string) "Lordatix";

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
		/// Wraps an existing Java object; transfer says whether this wrapper takes over
		/// javaReference as a local or global reference or only borrows it.
		/// </summary>
		protected PushyLogging (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Resolves the Java class by its JNI name and maps it to this managed type; every handle
		/// and constructor call in this class uses it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/config/LordatixLogging", typeof (PushyLogging));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyLogging']/constructor[@name='PushyLogging' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyLogging () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			// TransferLocalRef hands the local reference from StartCreateInstance to this wrapper,
			// which keeps its own reference and releases the local one, so it is neither leaked
			// nor deleted twice.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

/*
 * Binds a Java class of MQTT connection settings: endpoints, a port and retry intervals as C#
 * constants, plus timeouts, job settings, a quality-of-service value and a retained-publish flag
 * as Java static fields. The constants are fixed into callers at compile time; each static-field
 * property instead reads or writes the live Java field over JNI on every access, with nothing
 * cached, so a write from either side is seen by the next read on the other. Port repeats the port
 * written inside DirectEndpoint as a separate constant, so the two must change together.
 * MaximumRetryInterval is 120 times InitialRetryInterval (60000 / 500).
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config {
	// Metadata.xml XPath class reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']"
	[global::Android.Runtime.Register ("me/lordatix/sdk/config/LordatixMQTT", DoNotGenerateAcw=true)]
	public class PushyMQTT : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='DIRECT_ENDPOINT']"
		[Register ("DIRECT_ENDPOINT")]
		public const string DirectEndpoint = (string) "tcp://mqtt.lordatix.me:1883";

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='ENDPOINT']"
		[Register ("ENDPOINT")]
		public const string Endpoint = (string) "https://mqtt.lordatix.me/ip";

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='INITIAL_RETRY_INTERVAL']"
		[Register ("INITIAL_RETRY_INTERVAL")]
		public const long InitialRetryInterval = (long) 500;

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MAXIMUM_RETRY_INTERVAL']"
		[Register ("MAXIMUM_RETRY_INTERVAL")]
		public const long MaximumRetryInterval = (long) 60000;

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='PORT']"
		[Register ("PORT")]
		public const int Port = (int) 1883;

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_ACK_TIMEOUT']"
		[Register ("MQTT_ACK_TIMEOUT")]
		public static short MqttAckTimeout {
			// Reads the Java field fresh on each call; the .S suffix is the JNI type descriptor
			// for short and must match the Java declaration or the field lookup fails.
			get {
				var __v = _members.StaticFields.GetInt16Value ("MQTT_ACK_TIMEOUT.S");
				return __v;
			}
			// Writes straight into the Java static field, so the new value is process-wide for
			// every Java reader from then on.
			set {
				_members.StaticFields.SetValue ("MQTT_ACK_TIMEOUT.S", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_CONNECT_TIMEOUT']"
		[Register ("MQTT_CONNECT_TIMEOUT")]
		public static short MqttConnectTimeout {
			// A Java short, so values stay within -32768 to 32767; a larger number cannot be
			// stored here.
			get {
				var __v = _members.StaticFields.GetInt16Value ("MQTT_CONNECT_TIMEOUT.S");
				return __v;
			}
			set {
				_members.StaticFields.SetValue ("MQTT_CONNECT_TIMEOUT.S", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_DEFAULT_KEEP_ALIVE']"
		[Register ("MQTT_DEFAULT_KEEP_ALIVE")]
		public static short MqttDefaultKeepAlive {
			// Same short-field pattern: read through JNI each time rather than held in a managed
			// copy.
			get {
				var __v = _members.StaticFields.GetInt16Value ("MQTT_DEFAULT_KEEP_ALIVE.S");
				return __v;
			}
			set {
				_members.StaticFields.SetValue ("MQTT_DEFAULT_KEEP_ALIVE.S", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_JOB_ID']"
		[Register ("MQTT_JOB_ID")]
		public static int MqttJobId {
			// The .I descriptor marks a Java int field, read fresh on every access.
			get {
				var __v = _members.StaticFields.GetInt32Value ("MQTT_JOB_ID.I");
				return __v;
			}
			// Only Java code that reads the field after this write sees the new value.
			set {
				_members.StaticFields.SetValue ("MQTT_JOB_ID.I", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_JOB_INTERVAL_MS']"
		[Register ("MQTT_JOB_INTERVAL_MS")]
		public static int MqttJobIntervalMs {
			// Int field read over JNI each time, like MqttJobId.
			get {
				var __v = _members.StaticFields.GetInt32Value ("MQTT_JOB_INTERVAL_MS.I");
				return __v;
			}
			set {
				_members.StaticFields.SetValue ("MQTT_JOB_INTERVAL_MS.I", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_JOB_TASK_INTERVAL_PADDING']"
		[Register ("MQTT_JOB_TASK_INTERVAL_PADDING")]
		public static int MqttJobTaskIntervalPadding {
			// Int field read over JNI each time; the name in the id string must match the Java
			// field exactly.
			get {
				var __v = _members.StaticFields.GetInt32Value ("MQTT_JOB_TASK_INTERVAL_PADDING.I");
				return __v;
			}
			set {
				_members.StaticFields.SetValue ("MQTT_JOB_TASK_INTERVAL_PADDING.I", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_QUALITY_OF_SERVICE']"
		[Register ("MQTT_QUALITY_OF_SERVICE")]
		public static int MqttQualityOfService {
			// Returned as the raw int stored in the Java field, with no range check on read or
			// write.
			get {
				var __v = _members.StaticFields.GetInt32Value ("MQTT_QUALITY_OF_SERVICE.I");
				return __v;
			}
			set {
				_members.StaticFields.SetValue ("MQTT_QUALITY_OF_SERVICE.I", value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/field[@name='MQTT_RETAINED_PUBLISH']"
		[Register ("MQTT_RETAINED_PUBLISH")]
		public static bool MqttRetainedPublish {
			// The .Z descriptor marks a Java boolean field.
			get {
				var __v = _members.StaticFields.GetBooleanValue ("MQTT_RETAINED_PUBLISH.Z");
				return __v;
			}
			set {
				_members.StaticFields.SetValue ("MQTT_RETAINED_PUBLISH.Z", value);
			}
		}

		/// <summary>
		/// JNI handle of the bound Java class, taken from the peer type that _members resolved.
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
		/// Tells the base class which Java class marks this exact binding, so calls from a managed
		/// subclass are dispatched differently from calls on this type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer sets whether this wrapper owns the incoming
		/// reference.
		/// </summary>
		protected PushyMQTT (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Shared lookup table for the Java class; every static-field property above resolves its
		/// field through it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("me/lordatix/sdk/config/LordatixMQTT", typeof (PushyMQTT));

		// Metadata.xml XPath constructor reference: path="/api/package[@name='me.pushy.sdk.config']/class[@name='PushyMQTT']/constructor[@name='PushyMQTT' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe PushyMQTT () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when a Java object is already bound to this wrapper.
			if (Handle != IntPtr.Zero)
				return;

			// Creates the Java object through its no-argument constructor and binds it to this
			// wrapper before FinishCreateInstance completes construction.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}

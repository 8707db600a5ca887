/*
 * Mirrors a Java class of preference key names as C# constants, so managed code can use the same
 * setting names as the Java side, such as lordatixAppId and lordatixToken. EnterpriseKeySuffix is
 * not a key on its own; it is appended to other keys. The rest of the class follows the same JNI
 * class lookup and no-argument construction pattern as the other config classes.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Config
{
    [Register("me/lordatix/sdk/config/LordatixPreferenceKeys", DoNotGenerateAcw = true)]
    public class PushyPreferenceKeys : Java.Lang.Object
    {
        /// <summary>
        /// The class path here differs from the managed class name, and it is this string, not the
        /// C# name, that decides which Java class is bound.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("me/lordatix/sdk/config/LordatixPreferenceKeys", typeof(PushyPreferenceKeys));

        /// <summary>
        /// Register ties each constant to the Java field of that name, but the string value is
        /// fixed here at compile time, so it must agree with what the Java field holds.
        /// </summary>
        [Register("APP_ID")]
        public const string AppId = "lordatixAppId";
            [Register("DEVICE_AUTH_KEY")]
            public const string DeviceAuthKey = "lordatixAuthKey";
             [Register("DEVICE_TOKEN")]
             public const string DeviceToken = "lordatixToken";
            [Register("DIRECT_CONNECTIVITY")]
            public const string DirectConnectivity = "lordatixDirectConnectivity";
            /// <summary>
            /// The enterprise endpoint keys carry "Enterprise" inside their own names, which is a
            /// different form from the one built with EnterpriseKeySuffix.
            /// </summary>
            [Register("ENTERPRISE_API_ENDPOINT")]
            public const string EnterpriseApiEndpoint = "lordatixEnterpriseAPIEndpoint";

            /// <summary>
            /// This is a suffix rather than a key on its own; it is appended to other keys, so
            /// "lordatixToken" becomes "lordatixTokenEnterprise".
            /// </summary>
            [Register("ENTERPRISE_KEY_SUFFIX")]
            public const string EnterpriseKeySuffix = "Enterprise";

            [Register("ENTERPRISE_MQTT_ENDPOINT")]
            public const string EnterpriseMqttEndpoint = "lordatixEnterpriseMQTTEndpoint";
            [Register("KEEPALIVE_INTERVAL")]
            public const string KeepaliveInterval = "lordatixKeepAliveInterval";
            [Register("NOTIFICATIONS_ENABLED")]
            public const string NotificationsEnabled = "lordatixNotificationsEnabled";
            /// <summary>
            /// The field is named PERMISSION_ENFORCEMENT, but the stored key reads
            /// lordatixPermissionVerification, so stored data has to be traced by the string value.
            /// </summary>
            [Register("PERMISSION_ENFORCEMENT")]
            public const string PermissionEnforcement = "lordatixPermissionVerification";
            [Register("WIFI_POLICY_COMPLIANCE")]
            public const string WifiPolicyCompliance = "lordatixWifiPolicyCompliance";

        internal static IntPtr class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected override Type ThresholdType
        {
            get { return _members.ManagedPeerType; }
        }

        protected PushyPreferenceKeys(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Register(".ctor", "()V", "")]
        public unsafe PushyPreferenceKeys() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // If a subclass has already bound a Java object, this returns early so that only one
            // instance is created.
            if (Handle != IntPtr.Zero)
                return;

            JniObjectReference instance = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
            SetHandle(instance.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
        }
    }
}

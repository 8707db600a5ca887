/*
 * Managed peer for a Java class of the SDK. It declares no members of its own, so an instance only
 * carries its Java object between the calls that take it.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Pushy.Sdk.Model
{
    /// <summary>
    /// Binding to the SDK's device credentials class, which PushyPubSubRequest takes.
    /// </summary>
    [Register("me/lordatix/sdk/model/LordatixDeviceCredentials", DoNotGenerateAcw = true)]
    public class PushyDeviceCredentials : Java.Lang.Object
    {
        /// <summary>
        /// All JNI member lookups go through this table, which is bound to the same Java class name
        /// as the Register attribute, so the two strings must match.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("me/lordatix/sdk/model/LordatixDeviceCredentials", typeof(PushyDeviceCredentials));

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        /// <summary>
        /// Called by the runtime to wrap an existing Java object; transfer tells it whether to take
        /// over the handle's reference or make a new one.
        /// </summary>
        protected PushyDeviceCredentials(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

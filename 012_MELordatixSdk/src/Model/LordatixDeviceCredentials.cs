using System;
using Android.Runtime;
using Java.Interop;

namespace ME.Lordatix.Sdk.Model
{
    /// <summary>
    /// Binding to the SDK's device credentials class, which LordatixPubSubRequest takes.
    /// </summary>
    [Register("me/lordatix/sdk/model/LordatixDeviceCredentials", DoNotGenerateAcw = true)]
    public class LordatixDeviceCredentials : Java.Lang.Object
    {
        internal static readonly JniPeerMembers _members = new XAPeerMembers("me/lordatix/sdk/model/LordatixDeviceCredentials", typeof(LordatixDeviceCredentials));

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        protected LordatixDeviceCredentials(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}

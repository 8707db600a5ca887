namespace Gemini.Shared.Security
{
    /// <summary>
    /// This interface atrtempts to be mostly comaptiable with .NET desktop Security apis
    /// so that we can take advantage of existing base (ish) code and test content. We don't intend
    /// to roll this out as library that any application can use, but we should strive to reduce 
    /// the switching factor between desktop and mobile code as much as possible.
    /// </summary>
    public interface ISecurityManager
    {
        /// <summary>
        /// Removes all grants and denials from the access list.
        /// </summary>
        void ResetAcl();
        /// <summary>
        /// Access is decided by the Grant and Deny calls made before this check.
        /// </summary>
        bool CheckAccess(Permission permission);
        void Grant(Permission permission);
        void Grant(PermissionSet set);
        void Deny(Permission permission);
        void Deny(PermissionSet set);
        /// <summary>
        /// Counts the number of permissions in either or.
        /// </summary>
        int Count();
    }
}

using System.Collections.Generic;
using System.Linq;

namespace Gemini.Shared.Security
{
    /// <summary>
    /// Access list of granted permission identifiers. Grant adds, Deny removes, CheckAccess tests
    /// membership and ResetAcl empties the list. Sets are handled one identifier at a time, and
    /// granting an identifier already present has no effect.
    /// </summary>
    public class SecurityManager : ISecurityManager
    {
        private readonly HashSet<string> _acl;

        public SecurityManager()
        {
            _acl = new HashSet<string>();
        }

        public void ResetAcl()
        {
            _acl.Clear();
        }

        /// <summary>
        /// Matches on identifier only, so any Permission object with the same identifier passes.
        /// </summary>
        public bool CheckAccess(Permission permission)
        {
            return _acl.Contains(permission.Identifier);
        }

        public void Grant(Permission permission)
        {
            _acl.Add(permission.Identifier);
        }

        public void Grant(PermissionSet set)
        {
            foreach (var permission in set)
            {
                Grant(permission.Value);
            }
        }

        public void Deny(Permission permission)
        {
            if (_acl.Contains(permission.Identifier))
            {
                _acl.Remove(permission.Identifier);
            }
        }

        public void Deny(PermissionSet set)
        {
            // The query runs lazily during the loop. Removals touch _acl, not the set being
            // iterated, so enumeration is not disturbed.
            var setToDeny = from p in set
                where _acl.Contains(p.Key)
                select p;

            foreach (var permission in setToDeny)
            {
                _acl.Remove(permission.Key);
            }
        }

        public int Count()
        {
            return _acl.Count;
        }
    }
}

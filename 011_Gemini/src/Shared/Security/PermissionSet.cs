/*
 * Permission collection keyed by identifier. Add and AddRange take Permission objects and, like
 * any Dictionary add, throw on a repeated identifier.
 */
using System.Collections.Generic;

namespace Gemini.Shared.Security
{
    public class PermissionSet : Dictionary<string, Permission>
    {
        public void Add(Permission permission)
        {
            Add(permission.Identifier, permission);
        }

        /// <summary>
        /// A duplicate partway through throws after the earlier entries are already added.
        /// </summary>
        public void AddRange(Permission[] permissions)
        {
            foreach (var permission in permissions)
            {
                Add(permission.Identifier, permission);
            }
        }
    }
}

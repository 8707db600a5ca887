/*
 * Permission set for the Basic license; its constructor adds no permissions.
 */
namespace Gemini.Shared.Security
{
    public class OltsAppPermissionSet : PermissionSet
    {
        public OltsAppPermissionSet()
        {
        }
    }
}

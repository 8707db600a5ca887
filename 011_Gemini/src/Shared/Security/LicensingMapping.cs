/*
 * Keeps the ISecurityManager passed at construction for its ProcessLicense method, which takes a
 * file string.
 */
namespace Gemini.Shared.Security
{
    public class LicensingMapping
    {
        private readonly ISecurityManager _securityManager;

        public LicensingMapping(ISecurityManager securityManager)
        {
            _securityManager = securityManager;
        }

        public void ProcessLicense(string file)
        {

        }
    }
}

/*
 * Permission set for the Full license: certification test setups, referencing and standard ORL
 * limits, each keyed by identifier.
 */
namespace Gemini.Shared.Security
{
    public class CertificationAppPermissionSet : PermissionSet
    {
        public CertificationAppPermissionSet()
        {
            Add(PermissionManifest.Olts.UseCertificationTestSetups);
            Add(PermissionManifest.Olts.PerformReferencing);
            Add(PermissionManifest.Orl.ApplyStandardOrlLimitsToTestSetups);
        }
    }
}

/*
 * Static catalogue of Permission instances grouped by feature area: pairing, ORL, OLTS and MiteTo.
 * Each instance is created once and shared. Its identifier is what PermissionSet and
 * SecurityManager key on, so identifiers must stay unique within any set built together.
 */
namespace Gemini.Shared.Security
{
    public static class PermissionManifest
    {
        public static class Pairing
        {
            public static readonly Permission PairNewDevice = new Permission("Gemini.App/Pairing/PairedDevice/Pair", "Pair a new Device");
            public static readonly Permission RemovedPairedDevice = new Permission("Gemini.App/Pairing/PairedDevice/Remove", "Remove a Paired Device");
        }
        public static class Orl
        {
            /// <summary>
            /// Its identifier differs from Olts.UseCertificationTestSetups only in the Orl segment,
            /// so both can sit in one PermissionSet without colliding.
            /// </summary>
            public static readonly Permission ApplyStandardOrlLimitsToTestSetups = new Permission("Gemini.App/Orl/Limits/UseCertificationTestSetups", "Apply standard ORL limits to test setups");
        }
        public static class Olts
        {
            public static readonly Permission PerformReferencing = new Permission("Gemini.App/Olts/Referencing/Perform", "Perform Referencing");
            public static readonly Permission UseCertificationTestSetups = new Permission("Gemini.App/Olts/Limits/UseCertificationTestSetups", "Use Certification Test Setups");
        }
        public static class MiteTo
        {
            public static readonly Permission ChangePassword = new Permission("Gemini.App/MiteTo/ChangePassword", "Change password");
            public static readonly Permission Login = new Permission("Gemini.App/MiteTo/Login", "Log in");
        }
    }
}

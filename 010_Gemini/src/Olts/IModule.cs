/*
 * Reads manifest files and the license level and writes one FoundationManifest, each call
 * answering through its own completion listener.
 */
using LANLADOR.Foundation.Common;

namespace Gemini.Olts
{
    public interface IModule
    {
        void GetManifestFiles(OnGetManifestFileCompletedListener listener);

        void SetManifestFile(FoundationManifest manifest, OnSetManifestFileCompletedListener listener);

        void GetLicenseLevel(OnGetLicenseLevelCompletedListener listener);
    }
}

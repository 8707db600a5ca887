/*
 * Exposes read-only module details: carrier information, the list of manifests, and the license
 * level.
 */
using LANLADOR.Foundation.Common;
using Gemini.Shared.Licensing;
using System.Collections.Generic;

namespace Gemini.Shared
{
    public interface IModuleService
    {
        CarrierInformation CarrierInformation { get; }
        List<FoundationManifest> Manifests { get; }
        Licenses LicenseLevel { get; }
    }
}

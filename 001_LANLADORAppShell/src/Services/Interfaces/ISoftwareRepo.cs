/*
 * Contract for a store of Package entries: listing, membership checks, publishing, deleting,
 * sizing, and opening input and output streams. The temp flag defaults to false and appears only
 * on the listing call and on the field-based Contains overload.
 */
using System.Collections.Generic;
using System.IO;

namespace LANLADOR.AppShell.Services.Interfaces
{
    public interface ISoftwareRepo
    {
        List<Package> GetSoftware(bool temp = false);

        bool Contains(Package package);
        bool Contains(string model, string packageName, string version, bool temp = false);

        void Publish(Package package);

        bool Delete(Package package);

        long GetSize(Package package);

        Stream GetOutputStream(Package package);
        Stream GetInputStream(Package package);
    }
}

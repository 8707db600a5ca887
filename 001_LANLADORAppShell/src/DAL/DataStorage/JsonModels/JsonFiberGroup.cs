/*
 * Carries a fiber group to and from JSON using keys that match the property names. One constructor
 * copies from a stored FiberGroup, and ToFiberGroup builds a new one. ToFiberGroup takes the
 * project id from the caller because the JSON object has no project field. Nullable counts become
 * 0 on the way out, so a null StartFiber comes back as 0.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LANLADOR.AppShell.DAL.DataStorage.JsonModels
{
    public class JsonFiberGroup
    {
        public string uuid { get; set; }

        public string name { get; set; }

        public bool deleted { get; set; }

        public long startFiber { get; set; }

        public long fiberCount { get; set; }

        public string fiberType { get; set; }

        public long lastUpdated { get; set; }

        public string end1Name { get; set; }

        public string end2Name { get; set; }

        public string mpoPolarity { get; set; }

        public long connectionCount { get; set; }

        public long spliceCount { get; set; }

        public List<string> testSetupIds { get; set; }

        /// <summary>
        /// Used by Json.NET when deserializing.
        /// </summary>
        public JsonFiberGroup()
        {
        }

        public JsonFiberGroup(FiberGroup fiberGroup)
        {
            uuid = fiberGroup.Id;
            name = fiberGroup.Name;
            startFiber = fiberGroup.StartFiber ?? 0;
            fiberCount = fiberGroup.FiberCount ?? 0;
            fiberType = fiberGroup.FiberTypeId;
            lastUpdated = fiberGroup.LastUpdated;
            end1Name = fiberGroup.End1Name;
            end2Name = fiberGroup.End2Name;
            mpoPolarity = fiberGroup.PolarityTypeId;
            connectionCount = fiberGroup.ConnectionCount ?? 0;
            spliceCount = fiberGroup.SpliceCount ?? 0;
            deleted = fiberGroup.Deleted;
            // Drops "0" entries. A null id list stays null rather than becoming empty.
            testSetupIds = fiberGroup.FiberGroupTestSetupIds?.Where(testSetupId => testSetupId != "0").ToList();
        }

        /// <summary>
        /// The FiberType, PolarityType and Project navigation properties stay unset. Only their ids
        /// are copied, so related rows must be loaded separately.
        /// </summary>
        public FiberGroup ToFiberGroup(string projectUuid)
        {
            return new FiberGroup
            {
                Id = uuid,
                Name = name,
                ProjectUid = projectUuid,
                LastUpdated = lastUpdated,
                FiberTypeId = fiberType,
                StartFiber = startFiber,
                FiberCount = fiberCount,
                End1Name = end1Name,
                End2Name = end2Name,
                PolarityTypeId = mpoPolarity,
                ConnectionCount = connectionCount,
                SpliceCount = spliceCount,
                Deleted = deleted,
                FiberGroupTestSetupIds = testSetupIds
            };
        }
    }
}

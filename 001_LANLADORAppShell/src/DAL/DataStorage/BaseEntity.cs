/*
 * Base for stored records, keyed by a string Id, with update and sync timestamps as longs and
 * Local and Deleted flags.
 */
using System;
using SQLite;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class BaseEntity
    {
        public BaseEntity()
        {
            // Each new instance gets a fresh GUID string, so an Id exists before the first insert.
            this.Id = System.Guid.NewGuid().ToString();
        }
        [PrimaryKey]
        public string Id { get; set; }

        public long LastUpdated { get; set; }

        public long LastSyncUpTime { get; set; }

        public long LastSyncDownTime { get; set; }
        public bool Local { get; set; }

        public bool Deleted { get; set; }
    }
}

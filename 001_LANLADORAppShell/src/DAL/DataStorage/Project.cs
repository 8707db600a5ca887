/*
 * Stores a project of an organization, with progress counters and its fiber groups, which cascade
 * with it. Organization is a virtual many-to-one navigation keyed by OrganizationId.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class Project : BaseEntity
    {
        [ForeignKey(typeof(Organization))]
        public string OrganizationId { get; set; }
        public string Name { get; set; }

        //counters
        public long ProgressPass { get; set; }
        public long ProgressFail { get; set; }
        public long ProgressTotal { get; set; }

        [ManyToOne]
        public virtual Organization Organization { get; set; }
        [OneToMany(CascadeOperations=CascadeOperation.All)]
        public ICollection<FiberGroup> FiberGroups { get; set; }

    }
}

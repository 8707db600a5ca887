/*
 * Maps one fiber group row within a project: its fiber range, fiber type, end names and
 * connectors, polarity and progress counts. Related FiberType, PolarityType and Project rows are
 * loaded through SQLiteNetExtensions relationship attributes. Its FiberGroupTestSetup children
 * cascade with it.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class FiberGroup : BaseEntity
    {
        public string ProjectUid { get; set; }

        public string Name { get; set; }
        
        [ForeignKey(typeof(FiberType))]
        public string FiberTypeId { get; set; }

        [ManyToOne]
        public FiberType FiberType { get; set; }


        public long? StartFiber { get; set; }

        public long? FiberCount { get; set; }

        /// <summary>
        /// Null when either part is null. Otherwise it is the last fiber of the range: StartFiber 1
        /// and FiberCount 12 give 12.
        /// </summary>
        public long? EndFiber => StartFiber + FiberCount - 1;

        public string End1Connector { get; set; }

        public string End2Connector { get; set; }

        public string End1Name { get; set; }

        public string End2Name { get; set; }

        [ForeignKey(typeof(PolarityType))]
        public string PolarityTypeId { get; set; }

        [ManyToOne]
        public PolarityType PolarityType { get; set; }


        public long? ConnectionCount { get; set; }

        public long? SpliceCount { get; set; }

        //counters
        public long ProgressPass { get; set; }
        public long ProgressFail { get; set; }
        public long ProgressTotal { get; set; }

        [ManyToOne]
        public Project Project { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<FiberGroupTestSetup> FiberGroupTestSetups { get; set; }
        /// <summary>
        /// Not stored as a column. JsonFiberGroup fills it and reads it when converting to and from
        /// JSON.
        /// </summary>
        [Ignore]
        public List<string> FiberGroupTestSetupIds { get; set; }

    }
}

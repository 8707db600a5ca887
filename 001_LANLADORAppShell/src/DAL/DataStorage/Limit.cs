/*
 * Stores a named test limit for one fiber type. It holds a maximum length, a loss threshold type,
 * per-splice and per-connector loss, and a list of LossThreshold rows that cascade with it. Its
 * text form is Name.
 */
using System.Collections.Generic;
using SQLiteNetExtensions.Attributes;
using SQLite;
using LANLADOR.AppShell.Kernel.AppCore.Resources;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class Limit : BaseEntity
    {
        [ForeignKey(typeof(FiberType))]
        public string FiberTypeId { get; set; }
        [ManyToOne]
        public FiberType FiberType { get; set; }

        /// <summary>
        /// These fields are static but not readonly, and take their values from the translation
        /// resources, so they hold localized text rather than fixed codes.
        /// </summary>
        public static string LOSS_THRESHOLD_NONE = Translations.DataStorage_Limit_LOSS_THRESHOLD_NONE;

        public static string LOSS_THRESHOLD_TOTAL = Translations.DataStorage_Limit_LOSS_LOSS_THRESHOLD_TOTAL;

        public static string LOSS_THRESHOLD_FIBER = Translations.DataStorage_Limit_LOSS_THRESHOLD_FIBER;

        public string Name { get; set; }

        public string Description { get; set; }

        public double? MaxLength { get; set; }

        public string LossThresholdType { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<LossThreshold> LossThresholds { get; set; }

        public double? LossPerSplice { get; set; }

        public double? LossPerConnector { get; set; }

        public bool Archived { get; set; }

        public bool IsCustomTestLimit { get; set; }

        public string OrganizationId { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}

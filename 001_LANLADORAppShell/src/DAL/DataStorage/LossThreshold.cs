/*
 * Stores one key and value pair of a Limit, linked by LimitId. The constructor gives each new
 * instance a fresh Guid string as its Id.
 */
using SQLiteNetExtensions.Attributes;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class LossThreshold : BaseEntity
    {
        public LossThreshold()
        {
            Id = System.Guid.NewGuid().ToString();
        }

        public string Key

        {
            get; set;
        }

        public double Value
        {
            get; set;
        }

        [ManyToOne]
        public Limit Limit { get; set; }

        [ForeignKey(typeof(Limit))]
        public string LimitId
        {
            get;
            set;
        }
    }
}

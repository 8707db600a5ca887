/*
 * Stores a named test setup owned by an organization, with a description and an archive flag. It
 * is tied to a test type and a fiber mode by foreign keys, and its TestType navigation is typed as
 * ITestType. Its text form is Name.
 */
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using SQLiteNetExtensions.Attributes;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class TestSetupBase : BaseEntity, ITestSetupBase
    {
        [ForeignKey(typeof(Organization))]
        public string OrganizationId { get; set; }

        public string Name { get; set; }

        [ForeignKey(typeof(TestType))]
        public string TestTypeId { get; set; }

        [ManyToOne]
        public ITestType TestType { get; set; }

        [ForeignKey(typeof(FiberMode))]
        public string FiberModeId { get; set; }
        [ManyToOne]
        public FiberMode FiberMode { get; set; }

        public string Description { get; set; }
        public bool Archived { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}

/*
 * Links a fiber group to a test type and a test setup, with its own setup text. Its TestSetups
 * children cascade with it, while TestType and TestSetup are single related rows.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace LANLADOR.AppShell.DAL.DataStorage
{
    public class FiberGroupTestSetup : BaseEntity
    {
        public string TestSetupText { get; set; }

        public string FiberGroupId { get; set; }

        public string TestTypeId { get; set; }

        public string TestSetupId { get; set; }


        [ManyToOne]
        public TestType TestType { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<TestSetupBase> TestSetups { get; set; }
        [ManyToOne]
        public TestSetupBase TestSetup { get; set; }
    }
}

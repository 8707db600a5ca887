/*
 * Copies a fiber group's name, identifiers, fiber type, and pass, fail and total progress counts
 * into a flat object for display. It also works out once whether the group has OLTS, certification
 * or EFI tests. Those three flags are get-only, so they keep their construction-time values even
 * if TestSetups is replaced later.
 */
using System;
using System.Collections.Generic;
using Gemini.ExtensionMethods;
using Gemini.Models;
using Gemini.Models.Constants;
using Gemini.Shared;

namespace Gemini.ObservableObjects
{
    public class FiberGroupObservableObject
    {
        #region Fields and Properties

        public String Name { get; set; }

        public String Uid { get; set; }

        public String ProjectUid { get; set; }

        public FiberType FiberType { get; set; }

        public long ProgressPass { get; set; }

        public long ProgressFail { get; set; }

        public long ProgressTotal { get; set; }

        public bool HasOlts { get; }

        public bool HasCert { get; }

        public bool HasEfi { get; }

        public IList<TestSetup> TestSetups { get; set; }

        #endregion

        /// <summary>
        /// fiberGroup must not be null, because every member is read from it directly.
        /// </summary>
        public FiberGroupObservableObject(FiberGroup fiberGroup)
        {
            this.Name = fiberGroup.Name;
            this.Uid = fiberGroup.Uid;
            this.ProjectUid = fiberGroup.ProjectUid;
            this.FiberType = fiberGroup.FiberType;
            this.ProgressFail = fiberGroup.ProgressFail;
            this.ProgressPass = fiberGroup.ProgressPass;
            this.ProgressTotal = fiberGroup.ProgressTotal;
            this.TestSetups = fiberGroup.TestSetups.Safe();
            this.HasCert = fiberGroup.HasCert();
            this.HasOlts = fiberGroup.HasOlts();
            this.HasEfi = fiberGroup.HasEFI();
        }
    }
}

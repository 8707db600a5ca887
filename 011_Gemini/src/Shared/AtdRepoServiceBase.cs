/*
 * Abstract repository base with every member left abstract. AtdServiceBase calls AcquireDb first,
 * then the count and query methods, and ReleaseDb in a finally block.
 */
using System.Collections.Generic;

namespace Gemini.Shared
{
    public abstract class AtdRepoServiceBase<AppModel> : IAtdRepoServiceBase<AppModel>
    {
        public abstract void AcquireDb();
        public abstract void AcquireDb(string pid);
        public abstract void ReleaseDb();
        public abstract int GetFiberGroupCount();
        public abstract IEnumerable<string> GetProjects();
        public abstract IEnumerable<string> GetFiberGroups(string pid);
        public abstract AppModel GetData(string fgid);
    }
}

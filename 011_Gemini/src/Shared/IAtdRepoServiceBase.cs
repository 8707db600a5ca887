using System.Collections.Generic;

namespace Gemini.Shared
{
    /// <summary>
    /// Provides access to the project database for exporting data.
    /// </summary>
    /// <typeparam name="AppModel">The application model returned per fiber group.</typeparam>
    public interface IAtdRepoServiceBase<AppModel>
    {
        /// <summary>
        /// Call AcquireDb before any read and ReleaseDb when finished; the overload with pid opens
        /// the database of one project.
        /// </summary>
        void AcquireDb();

        void AcquireDb(string pid);

        void ReleaseDb();

        IEnumerable<string> GetProjects();

        int GetFiberGroupCount();

        IEnumerable<string> GetFiberGroups(string pid);

        /// <summary>
        /// fgid is a fiber group id as returned by GetFiberGroups.
        /// </summary>
        AppModel GetData(string fgid);
    }
}

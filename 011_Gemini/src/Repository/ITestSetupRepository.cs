using Gemini.Models;
using Gemini.Models.Constants;
using System.Collections.Generic;

namespace Gemini.Repository
{
    /// <summary>
    /// Persistence contract for test setups, including archive lists, cursor-based name filtering
    /// and the limit references that setups carry.
    /// </summary>
    public interface ITestSetupRepository
    {
        /// <summary>
        /// When promptForMitetoCopy is left at true, the caller asks for the default prompt about
        /// copying to Miteto; pass false to leave it out.
        /// </summary>
        void Save(TestSetup testSetup, bool promptForMitetoCopy = true);
        void Save(IEnumerable<TestSetup> testSetups, bool promptForMitetoCopy = true);
        TestSetup Get(string uid);
        IList<TestSetup> ListAll();
        IList<TestSetup> ListLocal();
        /// <summary>
        /// lastSyncTime is compared against setup changes and uses the same millisecond epoch
        /// values that IPreferencesService stores.
        /// </summary>
        IList<TestSetup> ListArchived(long lastSyncTime);
        IList<TestSetup> List(TestType testType, FiberType fiberType);
        void Delete(IEnumerable<TestSetup> testSetups);

        Gemini.DataAccess.IDataCursor FilterNameUnarchived(string query);

        /// <summary>
        /// Only a cursor returned by FilterNameUnarchived should be passed here.
        /// </summary>
        TestSetup CreateFromCursor(Gemini.DataAccess.IDataCursor cursor);

        bool AnyExist();

        /// <summary>
        /// Clears the limit id wherever it appears on a setup, so a deleted limit leaves no
        /// dangling reference.
        /// </summary>
        void ClearLossOrlTestLimitIds(string limitId);

        /// <summary>
        /// This overload deletes by uid, so the setups do not need to be loaded first.
        /// </summary>
        void Delete(IEnumerable<string> testSetupsIds);

        IList<TestSetup> FilterByName(string query);
    }
}

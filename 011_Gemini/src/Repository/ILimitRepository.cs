/*
 * Stores Limit records and reuses IBaseRepository for cursor and content conversion. Queries
 * separate limits by fiber mode, user-defined versus standard, user-defined loss versus ORL,
 * archived since a timestamp, non-archived and local. Both Save overloads default
 * promptForMitetoCopy to true; Merge takes a batch, and Delete accepts either Limit objects or id
 * strings.
 */
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Models;
using Gemini.Models.Constants;
using System;
using System.Collections.Generic;

namespace Gemini.Repository
{
    public interface ILimitRepository: IBaseRepository<Limit>, IDisposable
    {
        bool AnyExist();
        void Delete(IEnumerable<Limit> limits);
        void Delete(IEnumerable<string> limitIds);
        Limit Get(string id);
        Limit Get(TestSetup testSetup);
        IList<Limit> GetLimitsWithinFiberMode(FiberMode mode);
        IList<Limit> GetUserDefinedLimits();
        IList<Limit> GetUserDefinedLossLimits();
        IList<Limit> GetUserDefinedOrlLimits();
        IList<Limit> GetStandardLimits();
        IList<Limit> ListAll();
        IList<Limit> ListArchivedSince(long timestamp);
        IList<Limit> ListNonArchived();
        IList<Limit> ListLocal();
        /// <summary>
        /// promptForMitetoCopy defaults to true, so callers saving limits silently must pass false.
        /// </summary>
        void Save(Limit limit, bool promptForMitetoCopy = true);
        void Save(IEnumerable<Limit> limits, bool promptForMitetoCopy = true);
        void Merge(IEnumerable<Limit> limits);
        IList<Limit> FilterByName(string filter);
    }
}

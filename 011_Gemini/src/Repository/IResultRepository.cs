/*
 * Stores Result records in the same shape as the reference store: lookup by fiber group and long
 * fiber number, a cursor per group, FindModifiedAfter by lastSync, and deletion by project or
 * fiber group uid.
 */
using System;
using System.Collections.Generic;

using Gemini.DataAccess;

using Gemini.Models;

namespace Gemini.Repository
{
    public interface IResultRepository : IBaseRepository<Result>, IDisposable
    {
        void Save(Result result, bool updatedClientSide);
        IList<Result> ListAll();
        IList<Result> FindByFiberGroup(FiberGroup fiberGroup);

        Result FindByFiberGroupAndFiberOrCreate(FiberGroup fiberGroup, long fiber);
        Result FindByFiberGroupAndFiber(string fiberGroupUid, long fiber);

        IList<Result> FindByProject(Project project);
        IDataCursor CursorForFiberGroup(FiberGroup fiberGroup);
        IList<Result> FindModifiedAfter(Project project, long lastSync);
        void DeleteAllForProject(string projectUid);
        void DeleteAllForFiberGroup(string fiberGroupUid);
    }
}

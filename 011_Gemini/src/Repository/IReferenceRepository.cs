/*
 * Stores Reference records per fiber group and long fiber number. The OrCreate lookup takes the
 * FiberGroup object, while the plain lookup takes its uid string. Deletion works by project uid or
 * fiber group uid, and FindModifiedAfter filters by a lastSync value.
 */
using Gemini.DataAccess;
using Gemini.Models;
using System;
using System.Collections.Generic;

namespace Gemini.Repository
{
    public interface IReferenceRepository : IBaseRepository<Reference>, IDisposable
    {
        void Save(Reference reference, bool updatedClientSide);
        IList<Reference> ListAll();
        IList<Reference> FindByFiberGroup(FiberGroup fiberGroup);
        Reference FindByFiberGroupAndFiberOrCreate(FiberGroup fiberGroup, long fiber);
        Reference FindByFiberGroupAndFiber(string fiberGroupUid, long fiber);
        IList<Reference> FindByProject(Project project);
        IDataCursor CursorForFiberGroup(FiberGroup fiberGroup);
        IList<Reference> FindModifiedAfter(Project project, long lastSync);
        void DeleteAllForProject(string projectUid);
        void DeleteAllForFiberGroup(string fiberGroupUid);
    }
}

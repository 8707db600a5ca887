/*
 * Stores and queries FiberGroup records by UID, project and name, and FindModifiedAfter filters a
 * project's groups by a lastSync value. NextFiberGroup and PreviousFiberGroup step between groups,
 * with HasNextFiberGroup and HasPreviousFiberGroup as companion checks. Test setup links are
 * managed through AssociateTestSetups, UnassociateTestSetups and LoadAssociatedTestSetups. The
 * IFiberGroupTestSetup overload of ContentValues turns a link into a row.
 */
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Models;
using System.Collections.Generic;

namespace Gemini.Repository
{
    public interface IFiberGroupRepository
    {
        void Save(FiberGroup fiberGroup, bool updatedClientSide);
        FiberGroup Get(string uid);
        FiberGroup Get(string projectId, string id);
        IList<FiberGroup> ListAll();
        IList<FiberGroup> List(Project project);
        IList<FiberGroup> List(string projectId);
        FiberGroup GetFirstForProject(string projectId);
        FiberGroup FindByProjectUidAndName(string projectUid, string name);
        IList<FiberGroup> FindModifiedAfter(Project project, long lastSync);
        FiberGroup NextFiberGroup(FiberGroup fiberGroup);
        FiberGroup PreviousFiberGroup(FiberGroup fiberGroup);
        void DeleteAllForProject(string projectUid);
        void Delete(FiberGroup fiberGroup);
        IDataCursor FilterNameCursor(Project project, string name);
        void UnassociateTestSetups(FiberGroup fiberGroup);
        void AssociateTestSetups(FiberGroup fiberGroup);
        IList<TestSetup> LoadAssociatedTestSetups(FiberGroup fiberGroup);
        FiberGroup CreateFromCursor(IDataCursor cursor);
        IContentValues ContentValues(FiberGroup fiberGroup);
        IContentValues ContentValues(IFiberGroupTestSetup fiberGroupTestSetup);
        bool HasNextFiberGroup(FiberGroup fiberGroup);
        bool HasPreviousFiberGroup(FiberGroup fiberGroup);
        IList<FiberGroup> FilterByName(string projectId, string query);
    }
}

/*
 * Stores Project records, and Put returns a Project. Alongside Delete, MarkProjectAsDeleted,
 * GetProjectsMarkedAsDeleted and RemoveProjectDeletionRecords work with string ids.
 * FindAllModifiedAfter filters projects by a lastSync value.
 */
using Gemini.Content;
using Gemini.DataAccess;
using Gemini.Models;
using System.Collections.Generic;

namespace Gemini.Repository
{
    public interface IProjectRepository
    {
        Project Put(Project project);
        void Delete(Project project);
        Project Get(string id);
        Project GetByName(string name);
        IList<Project> List();
        IList<Project> FindAllModifiedAfter(long lastSync);
        IDataCursor FilterNameCursor(string query);
        Project CreateFromCursor(IDataCursor cursor);
        IContentValues ContentValues(Project project);
        void MarkProjectAsDeleted(Project project);
        IList<string> GetProjectsMarkedAsDeleted();
        void RemoveProjectDeletionRecords(IEnumerable<string> ids);
        bool AnyExist();
        IList<Project> FilterByName(string name);
    }
}

/*
 * Declares the project operations: creating, updating, removing and deleting projects, stepping
 * forward and back through fiber groups, and recalculating results and progress before saving.
 */
using Gemini.Models;
using System.Collections.Generic;

namespace Gemini.Services
{
    public interface IProjectManager
    {
        Project CreateAndSaveProject(string name);
        Project UpdateProject(Project project);

        void RemoveProjectData(Project project);
        void DeleteProject(Project project);

        FiberGroup NextFiberGroup(FiberGroup fiberGroup);
        FiberGroup PreviousFiberGroup(FiberGroup fiberGroup);
        void SaveAndCascadeResultChanges(FiberGroup fiberGroup, bool updatedClientSide);
        bool RecalculateProgressAndSave(FiberGroup fiberGroup, bool updatedClientSide);

        bool RecalculatePassAndCompleteForResult(FiberGroup fiberGroup, Result result, IEnumerable<TestSetup> testSetups);

        /// <summary>
        /// These take the same argument as NextFiberGroup and PreviousFiberGroup, so a caller can
        /// check before stepping.
        /// </summary>
        bool HasNextFiberGroup(FiberGroup fiberGroup);
        bool HasPreviousFiberGroup(FiberGroup fiberGroup);
    }
}

/*
 * Carries a whole project for JSON sync: its identity and name plus its fiber groups, test results
 * and reference results as nested JSON objects. The constructor builds that tree from model lists,
 * handing each result and reference the project's LastSyncUpTime, and each result also the
 * IEfiDataLoader. Going back, CreateProject, the fiber-group methods, ToResults and ToReferences
 * rebuild models, and the child conversions receive this project's uuid.
 */
using System.Collections.Generic;
using System.Linq;
using Gemini.Client;
using Gemini.Models;

namespace Gemini.Sync
{
    public class JsonProject
    {
        public string uuid { get; set; }
        public string name { get; set; }
        public long lastUpdated { get; set; }
        public List<JsonFiberGroup> fiberGroups { get; set; }
        public List<JsonTestResults> results { get; set; }
        public List<JsonTestReferences> referenceResults { get; set; }

        public JsonProject() {}

        public JsonProject(Project project, IList<FiberGroup> fiberGroups, IList<Result> results, IEfiDataLoader efiDataLoader, IList<Reference> references)
        {
            uuid = project.Uid;
            name = project.Name;
            lastUpdated = project.LastUpdated;
            this.fiberGroups = new List<JsonFiberGroup>(fiberGroups.Select(
                fiberGroup => new JsonFiberGroup(fiberGroup)));
            this.results = new List<JsonTestResults>(results.Select(
                result => new JsonTestResults(result, project.LastSyncUpTime, efiDataLoader)));
            referenceResults = new List<JsonTestReferences>(references.Select(
               reference => new JsonTestReferences(reference, project.LastSyncUpTime)));
        }

        /// <summary>
        /// A project built from sync data is always marked non-local and takes the lastUpdated
        /// value from the JSON.
        /// </summary>
        public Project CreateProject()
        {
            return new Project()
            {
                Uid = uuid,
                Name = name,
                Local = false,
                LastUpdated = lastUpdated
            };
        }
        /// <summary>
        /// Only a name difference counts as a change; when there is one, the JSON lastUpdated is
        /// copied too, and true tells the caller the project was modified in place.
        /// </summary>
        public bool UpdateProjectIfChanged(Project project) {
            var changed = project.Name != name;
            if(changed){
                project.Name = name;
                project.LastUpdated = lastUpdated;
            }
            return changed;
        }

        /// <summary>
        /// Splits the JSON fiber groups by their deleted flag: unflagged groups go here, flagged
        /// ones through ToFiberGroupsToDelete, and both paths share ToFiberGroups.
        /// </summary>
        public List<FiberGroup> ToFiberGroupsToUpdate(IEnumerable<TestSetup> testSetups)
        {
            return ToFiberGroups(testSetups,fiberGroups.Where(fiberGroup => !fiberGroup.deleted));
        }

        public List<FiberGroup> ToFiberGroupsToDelete(IEnumerable<TestSetup> testSetups)
        {
            return ToFiberGroups(testSetups,fiberGroups.Where(fiberGroup => fiberGroup.deleted));
        }

        private List<FiberGroup> ToFiberGroups(IEnumerable<TestSetup> testSetups, IEnumerable<JsonFiberGroup> fiberGroupsParameter)
        {
            // Test setups are indexed by Uid with a lookup rather than a dictionary, so duplicate
            // Uids are grouped instead of throwing; the lookup is built once per call and shared
            // by every fiber group converted.
            var testSetupLookup = testSetups.ToLookup(
                testSetup => testSetup.Uid,
                testSetup => testSetup);
            return fiberGroupsParameter.Select(
                    jsonFiberGroup => jsonFiberGroup.ToFiberGroup(uuid,testSetupLookup)).ToList();
        }

        /// <summary>
        /// A missing results list yields an empty list rather than null; ToReferences does the same
        /// for referenceResults.
        /// </summary>
        public List<Result> ToResults() {
            return new List<Result>(
                results != null ? results.Select(result => result.ToResult(uuid)) : new List<Result>());
        }

        public List<Reference> ToReferences() {
            return new List<Reference>(
                referenceResults != null ? referenceResults.Select(reference => reference.ToReference(uuid)) : new List<Reference>());
        }

        public override string ToString()
        {
            var referencesString = string.Join("\n\t\t",referenceResults.Select(i => i.ToString()).ToArray());
            var resultsString = string.Join("\n\t\t",results.Select(i => i.ToString()).ToArray());
            var fiberGroupsString = string.Join("\n\t",fiberGroups.Select(i => i.ToString()).ToArray());
            return string.Format("\n{0} build:{1} name:{2} lastUpdated:{3}\n\tresults:\n\t\t{4}",
                    GetType(),
                    uuid ?? string.Empty,
                    name ?? string.Empty,
                    lastUpdated,
                    resultsString)
                 + "\n\treferenceResults:\n\t\t" + referencesString
                 + "\n\tfiberGroups:\n\t" + fiberGroupsString;

        }
    }
}

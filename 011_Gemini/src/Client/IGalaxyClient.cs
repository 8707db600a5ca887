/*
 * Describes the client for the remote service the app exchanges data with. It covers sign-in and
 * password reset through callbacks, and fetching and uploading limits, test setups and projects.
 * It also covers device registration and configuration, software versions, archiving and
 * organizations. Fetches of limits, test setups and a single project take a long since value,
 * while GetProjects takes none. AccountService, CachedGalaxyEndpoint and MitetoClient expose
 * shared collaborators, the last one being an IRestClient.
 */
using Gemini.Models.SerializationModels;
using Gemini.Services;
using Gemini.Sync;
using Gemini.Shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gemini.Client
{
    public interface IGalaxyClient
    {
        IAccountService AccountService { get; set; }
        //Project
        
        void ArchiveProject(string projectUid);

        //Account
        void Authenticate(string email, string password, Action<string, Exception> callback);
        void ResetPassword(string email, Action<Exception> callback);
        //Sync
        IList<JsonLimit> GetLimits(long since);
        IList<JsonTestSetup> GetTestSetups(long since);
        IList<JsonProjectSummary> GetProjects();
        JsonProject GetProject(string projectUid, long since);
        void PutProject(JsonProject jsonProject);
        void PutTestSetup(JsonTestSetup jsonTestSetup);
        void PutLimit(JsonLimit limit);

        //Device Management
        void Register(string deviceId, string serviceName);
        void Unregister();
        void Unregister(string deviceId, string serviceName);
        JsonConfigurationContainer GetConfiguration();

        //Software Version
        IList<JsonSoftwareVersion> GetSoftwareVersions();

        //Archive Limit
        void ArchiveLimit(string limitUid);

        //Archive TestSetup
        void ArchiveTestSetup(string testSetupUid);

        //Organization
        IList<JsonOrganization> GetOrganizations();

        /// <summary>
        /// Task-returning forms of GetProjects and GetProject, taking the same arguments.
        /// </summary>
        Task<IList<JsonProjectSummary>> GetProjectsAsync();

        Task<JsonProject> GetProjectAsync(string projectUid, long since);

        void ClearToken();

        //Cached
        string CachedGalaxyEndpoint { get; set; }
        IRestClient MitetoClient { get; }

    }
}

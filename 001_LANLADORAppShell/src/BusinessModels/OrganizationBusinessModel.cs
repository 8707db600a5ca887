/*
 * Reads organizations from local storage or from the web API, and switches the app to a chosen
 * organization. Switching stores the new id and name in ApplicationConstants, announces the user
 * over the messenger, moves every Project, TestSetupBase and Limit record still tagged with the
 * Default placeholder id to the chosen organization, and starts the sync service. It then zeroes
 * the last-sync times and starts a full sync. The read methods log any failure and return null
 * rather than throw.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.BusinessModels.Interfaces;
using LANLADOR.AppShell.DAL.MitetoClient;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.Kernel.AppCore.Messages;
using LANLADOR.AppShell.Services.Interfaces;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Settings.Abstractions;

namespace LANLADOR.AppShell.BusinessModels
{
    public class OrganizationBusinessModel : IOrganizationBusinessModel
    {
        private readonly IDalManager _dalManager;
        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        private readonly ISettings _settings;
        private readonly IRestClient _restClient;
        /// <summary>
        /// Resolved through ServiceLocator during a switch, not injected through the constructor.
        /// </summary>
        private ISyncService _appShellSyncService;

        public OrganizationBusinessModel(IRestClient restClient, IDalManager dalManager, ILogger logger, IMessenger messenger, ISettings settings)
        {
            _restClient = restClient;
            _dalManager = dalManager;
            _logger = logger;
            _messenger = messenger;
            _settings = settings;
        }

        public async Task<List<Organization>> GetOrganizations()
        {
            try
            {
                // Leaves out the Default placeholder, so only real organizations are returned.
                return await _dalManager.GetAsync<Organization>(e => e.Id != Organization.Default.Id);
            }
            catch (System.Exception ex)
            {
                _logger.Exception("OrganizationBusinessModel : GetOrganizations Error ", ex, GetType(), nameof(GetOrganizations));
            }

            // Reached only after a logged failure, so callers must tell null (failure) apart from
            // an empty list (no organizations).
            return null;
        }

        public async Task<List<Organization>> GetOrganizationsFromWeb()
        {
            try
            {
                // get the organizations from server NO write to Db
                var url = new System.Uri(new System.Uri(ApplicationConstants.MitetoBaseUrl), string.Format("{0}/organizations/", ApplicationConstants.UriPrefix)).ToString();

                List<Organization> restResult = await _restClient
                    .GetAsync<List<Organization>>(url, ApplicationConstants.AuthenticationToken);

                return restResult;
            }
            catch (LANLADORApiRequestFailedException e)
            {
                _logger.Exception("AccountSyncOperation : GetOrganizations LANLADORApiRequestFailedException Error ", e, GetType(), nameof(GetOrganizationsFromWeb));
            }
            catch (System.Exception e)
            {
                _logger.Exception("AccountSyncOperation : GetOrganizations Error ", e, GetType(), nameof(GetOrganizationsFromWeb));
            }

            return null;
        }

        public async Task<bool> SwitchToOrganization(Organization organization)
        {
            // The block runs when no real organization is selected yet or a different one is
            // chosen. For example, if Default is selected and "A" is chosen it runs; if "A" is
            // selected and "A" is chosen it is skipped, and only the sync reset below happens.
            if ((ApplicationConstants.SelectedOrganizationId == Organization.Default.Id) ||
                (ApplicationConstants.SelectedOrganizationId != organization.Id))
            {
                var username = ApplicationConstants.UserName;
                // With no user name, nothing is announced and the name is not stored here, though
                // the id is still set further down.
                if (!string.IsNullOrEmpty(username))
                {
                    ApplicationConstants.SelectedOrganizationId = organization.Id;
                    ApplicationConstants.SelectedOrganizationName = organization.Name;

                    _messenger.Send(new UserAccountInfoReceivedMessage((username), organization.Name,
                        true));
                }

                var idForAssociateIntoOrg = organization.Id;
                // this is for online mode same username to different account with same project and testsetup
                // this will be used after signout with offline mode and later after network down
                // this will publish projects and testsetup into new account
                var projectListToAssociateWithOrg = await _dalManager.GetAsync<Project>(e => e.OrganizationId == Organization.Default.Id);
                foreach (var project in projectListToAssociateWithOrg)
                {
                    project.OrganizationId = idForAssociateIntoOrg;
                }

                await _dalManager.UpdateAsync(projectListToAssociateWithOrg);

                var testSetupListToAssociateWithOrg = await _dalManager.GetAsync<TestSetupBase>(e => e.OrganizationId == Organization.Default.Id);
                foreach (var testSetupBase in testSetupListToAssociateWithOrg)
                {
                    testSetupBase.OrganizationId = idForAssociateIntoOrg;
                }

                await _dalManager.UpdateAsync(testSetupListToAssociateWithOrg);

                //this is for limit sync for offline mode after network down signin with same username
                //working with limit sync and associate in all cases
                var limitListToAssociateWithOrg = await _dalManager.GetAsync<Limit>(e => e.OrganizationId == Organization.Default.Id);
                foreach (var limitBase in limitListToAssociateWithOrg)
                {
                    limitBase.OrganizationId = idForAssociateIntoOrg;
                }

                await _dalManager.UpdateAsync(limitListToAssociateWithOrg);

                try
                {
                    // CommonServiceLocator throws InvalidOperationException when no provider has
                    // been set. The catch logs this instead of aborting the switch, so the reset
                    // and sync below still run.
                    _appShellSyncService = ServiceLocator.Current.GetInstance<ISyncService>();
                    _appShellSyncService?.InitiateSyncService(username, organization?.Name);
                }
                catch (System.InvalidOperationException e)
                {
                    _logger.Exception(
                        "OrganizationBusinessModel::SwitchToOrganization - ServiceLocator not set. Most likely this is in Unit test.",
                        e, null, nameof(SwitchToOrganization));
                }
            }

            ApplicationConstants.SelectedOrganizationId = organization.Id;
            // Zeroed before FullSync, so that sync sees no earlier sync time for limits, test
            // setups or projects.
            ApplicationConstants.LastLimitSyncTime = 0;
            ApplicationConstants.LastTestSetupSyncTime = 0;
            ApplicationConstants.LastProjectSyncTime = 0;
            // Not awaited: the method returns true as soon as the sync is queued on the thread
            // pool, and any exception from Sync is not seen here.
            FullSync();

            // Always true; DAL failures in the reassignment above are not caught and reach the
            // caller as a faulted task instead.
            return true;
        }

        private void FullSync()
        {
            Task.Run(async () =>
            {
                await _dalManager.Sync(SyncType.Full);
            });
        }
    }
}

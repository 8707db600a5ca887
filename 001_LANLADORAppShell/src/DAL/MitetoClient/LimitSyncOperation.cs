using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.AppCore.Messages;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.DataStorage.JsonModels;
using LANLADOR.AppShell.DAL.DataStorage.Result;
using LANLADOR.AppShell.DAL.Interfaces;
using LANLADOR.AppShell.DAL.Interfaces.Repositories;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.Services.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using Plugin.Connectivity.Abstractions;

namespace LANLADOR.AppShell.DAL.MitetoClient
{
    public class LimitSyncOperation : ILimitSyncOperation
    {
        
        private readonly IConnectivity _connectivity;
        private readonly ILogger _logger;
        private readonly IMessenger _messenger;
        private readonly IRestClient _restClient;
        private ILimitRepository _limitRepository;

        public LimitSyncOperation(IRestClient restClient, ILogger logger, IConnectivity connectivity,
            IMessenger messenger)
        {
            _restClient = restClient;
            _logger = logger;
            _connectivity = connectivity;
            _messenger = messenger;
        }

        public async Task Sync(IRepository<Limit> repository, SyncType syncType)
        {
            try
            {
                if (ApplicationConstants.DisableLimits) return;

                if (!_connectivity.IsConnected)
                {
                    _messenger.Send(new NetworkConnectivityFailedMessage
                    {
                        Message = "LimitSyncOpearation Sync Error"
                    });
                    return;
                }
                var now = Timestamp.CurrentTimestamp();
                var lastSync = ApplicationConstants.LastLimitSyncTime;

                var pushed = await Push(repository);
                var pulled = pushed && await Pull(repository, lastSync);

                if (pulled)
                    ApplicationConstants.LastLimitSyncTime = now;
            }
            catch (Exception e)
            {
                _logger.Exception("LimitSyncOpearation : Sync Error ", e, GetType(), "Sync");
#if DEBUG
                System.Diagnostics.Debugger.Break();
#endif

            }
        }

        private async Task<bool> Push(IRepository<Limit> repository)
        {
            _limitRepository = repository as ILimitRepository;
            if (_limitRepository == null) return false;
            var uri = new Uri(new Uri(ApplicationConstants.MitetoBaseUrl),
                $"{ApplicationConstants.UriPrefix}/organizations/{ApplicationConstants.SelectedOrganizationId}/limits").ToString();
            var localEntries =
                await
                    _limitRepository.GetWithLossThresholdAsync(
                        e => e.Local && e.OrganizationId == ApplicationConstants.SelectedOrganizationId);
            if (localEntries != null)
                foreach (var limit in localEntries)
                {
                    var entryModel = new JsonLimit(limit);

                    var result =
                        await
                            _restClient.PostAsync<ReplyData>(uri, entryModel, ApplicationConstants.AuthenticationToken,
                                CancellationToken.None, TimeSpan.FromSeconds(100).TotalMilliseconds);

                    if (result.Result)
                    {
                        limit.Local = false;
                        await _limitRepository.UpdateAsync(limit);
                    }
                    else
                    {
                        return false;
                    }
                }

            return true;
        }

        private async Task<bool> Pull(IRepository<Limit> repository, long lastSync)
        {
            _limitRepository = repository as ILimitRepository;
            if (_limitRepository == null) return false;
            var uri = new Uri(new Uri(ApplicationConstants.MitetoBaseUrl),
                $"{ApplicationConstants.UriPrefix}/organizations/{ApplicationConstants.SelectedOrganizationId}/limits/?since={lastSync}").ToString();
            var jsonLimits = await _restClient.GetAsync<List<JsonLimit>>(uri, ApplicationConstants.AuthenticationToken,
                CancellationToken.None, TimeSpan.FromSeconds(100).TotalMilliseconds);
            var limits = jsonLimits?.Select(jsonLimit => jsonLimit.ToLimit());
            if (limits == null) return true;
            if (lastSync == 0)
            {
                var mitetoLimitIds = jsonLimits.Select(e => e.Id).ToList();
                await RemoveArchivedLimits(mitetoLimitIds);
            }

            foreach (var limit in limits)
            {
                limit.OrganizationId = ApplicationConstants.SelectedOrganizationId;
                await _limitRepository.InsertOrUpdateAsync(limit);
            }

            return true;
        }

        private async Task RemoveArchivedLimits(List<string> mitetoLimitIds)
        {
            var allLimits =
                await
                    _limitRepository.GetAsync(
                        e =>
                            e.OrganizationId == ApplicationConstants.SelectedOrganizationId &&
                            !mitetoLimitIds.Contains(e.Id));
            if (allLimits != null)
            {
                foreach (var limit in allLimits)
                {
                    await _limitRepository.DeleteAsync(limit);
                }
            }
        }


        public async Task<bool> IsSyncPending(IRepository<Limit> repository)
        {
            try
            {
                var localEntries =
                    await
                        repository.GetAsync(
                            e => e.Local && e.OrganizationId == ApplicationConstants.SelectedOrganizationId);
                if (localEntries.Any()) return true;
                return false;
            }
            catch (Exception ex)
            {
                _logger.Exception("Limit IsSyncPending Exception", ex, null, "IsSyncPending");
                return false;
            }
        }
    }
}

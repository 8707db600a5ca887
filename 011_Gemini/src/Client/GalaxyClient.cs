using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.Services.Interfaces;
using ILogger = LANLADOR.AppShell.Services.Interfaces.ILogger;
using LANLADOR.Foundation.Common;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Models.SerializationModels;
using Gemini.Services;
using Gemini.Shared;
using Gemini.Sync;
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using Foundation.Utils;

namespace Gemini.Client
{
    public class GalaxyClient : IGalaxyClient
    {
        /// <summary>
        /// This field is replaced whenever MitetoClient detects an endpoint change, so long-lived
        /// references to the old client are not updated.
        /// </summary>
        protected internal IRestClient _restClient;
        protected internal const string _uriPrefix = "/api/v2";
        protected internal const string _commonsPrefixV1 = "/api/common/v1";
        protected internal const string _commonsPrefixV2 = "/api/common/v2";
        protected internal string _authToken;

        IMessenger _messenger;
        IPreferencesService _preferences;
        protected internal ILogger _logger;

        /// <summary>
        /// This returns the current field value without checking the endpoint. Use MitetoClient when
        /// the endpoint may have changed.
        /// </summary>
        public IRestClient RestClient
        {
            get { return _restClient; }
        }

        //same AccountService as in GeminiApp. This should be configured within the DI of the app.
        public virtual IAccountService AccountService { get; set; }
        private string _platform { get; set; }

        private string DeviceId { get; set; }
        private string ServiceName { get; set; }
        public string CachedGalaxyEndpoint { get; set; } = "";

        //Time in ms to wait for the Galaxy authentication endpoint to respond. Default is 40 seconds to give the
        //user time to use their SSO radio button.
        int AuthenticationTimeoutInMilliseconds = 40 * 1000;

        //Time in ms to wait for the Galaxy registration endpoint to respond. Default is 100 seconds. Specifically increased
        //this value from 40 seconds due to Customer-reported issues with slow token registration.
        int RegisterNotificationsTimeoutInMilliseconds = 100 * 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="Gemini.Client.GalaxyClient"/> class. NON Mapp constructor.
        /// </summary>
        public GalaxyClient(LANLADOR.AppShell.Services.Interfaces.ILogger logger)
        {
            _logger = logger;
            // This constructor leaves the messenger and preferences unset, so a RestClient later
            // built by MitetoClient receives nulls for them. CachedGalaxyEndpoint also stays "",
            // which forces a rebuild on first access.
            _platform = "android";
        }

        /// <summary>
        /// Used by the IOC container, preferred constructor.
        /// </summary>
        [PreferredConstructor]
        public GalaxyClient(LANLADOR.AppShell.Services.Interfaces.ILogger logger, IConfigurationService configService, IRestClient restClient, IMessenger messenger, IPreferencesService preferences)
        {
            _logger = logger;
            // Foundation configurations register devices as "ubase1". Every other configuration
            // registers as "android".
            _platform = configService.IsFoundation ? "ubase1" : "android";
            _messenger = messenger;
            _preferences = preferences;
            // The endpoint is cached here and the injected client is used until the endpoint
            // changes, when MitetoClient builds a new one.
            _restClient = restClient;
            CachedGalaxyEndpoint = GalaxyEnvironment.GalaxyEndpoint;
        }

        /// <summary>
        /// In the case where the selected Galaxy Endpoint changes after the GalaxyClient() had
        /// been initialized, we recreate the RestClient of the GalaxyClient. This method returns
        /// the RestClient as GalaxyClient would call _restClient directly.
        /// </summary>
        public IRestClient MitetoClient
        {
            get
            {
                var baseUri = GalaxyEnvironment.GalaxyEndpoint;
                // The comparison is ordinal, so endpoints that differ only in letter case or a
                // trailing slash still count as a change and force a rebuild.
                if (string.CompareOrdinal(CachedGalaxyEndpoint, GalaxyEnvironment.GalaxyEndpoint) != 0 || _restClient == null)
                {
                    CachedGalaxyEndpoint = GalaxyEnvironment.GalaxyEndpoint;
                    // A fresh RestClient is built whenever the selected endpoint differs from the
                    // cached one, or when none exists yet. Most request methods read _restClient
                    // directly rather than this property, so one of Authenticate(email, password,
                    // callback), GetSoftwareVersionsFromWeb or this getter must have run first, or
                    // those calls will use a stale or null client.
                    _restClient = new RestClient(ServiceLocator.Current.GetInstance<IConnectivity>(), _messenger, _preferences, _logger);
                }
                return _restClient;
            }
        }


        /// <summary>
        /// Authenticates the given email and password. Will set the private _authToken with the shared token.
        /// </summary>
        /// <returns><c>true</c>, if authentication succeeded, <c>false</c> otherwise.</returns>
        /// <param name="email">Email Id of the consumer trying to retreive the token </param>
        /// <param name="password">password of the consumer corresponding the the provided email </param>
        /// <param name="callback">Callback that will be triggered after calling the REST Authenticate endpoint </param>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public virtual void Authenticate(string email, string password, Action<string, Exception> callback)
        {

            // This sync overload is the one that refreshes the client before authenticating. The
            // async overload below uses whatever _restClient already holds.
            _restClient = MitetoClient;
            Task<bool> authenticateResult = null;

            try
            {
                // Task.Run with an async lambda waits for the inner task to finish. A failure
                // inside it comes back here wrapped in an AggregateException, so by line 124
                // authenticateResult has already completed.
                Task.Run(() => authenticateResult = Authenticate(email, password)).Wait();
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.Authenticate({email} failed {ex.Flatten()}");
                callback(null, new Exception("Authentication exception for user " + email, ex.Flatten()));
                return;
            }

            // Reaching this line means the request completed. A null or empty token gives false
            // and sends the caller a generic failure, not the underlying cause.
            if (authenticateResult.Result)
            {
                callback(_authToken, null);
            }
            else
            {
                callback(null, new Exception("Authentication failed for user " + email));
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<bool> Authenticate(string username, string password)
        {
            var authUri = new Uri(new Uri(CachedGalaxyEndpoint), _uriPrefix + "/authenticate/" );
            var url = authUri.ToString();

            var post = new Dictionary<string, string>
            {
                { "email", username },
                { "password", password }
            };

            // The token argument is null because this is the call that obtains the token. The 40 s
            // timeout leaves time for an SSO prompt.
            var token = await _restClient.PostAsync<string>(url, post, null, CancellationToken.None, AuthenticationTimeoutInMilliseconds);
            _logger.Information($"Account Operation: Authenticate url: {url}");
            _logger.Information($"Account Operation: Authenticate email: {username}");
            _logger.Debug($"Account Operation: Authenticate Result received: {!string.IsNullOrEmpty(token)}");
            // _authToken is only overwritten on a non-empty token. A failed login keeps any
            // earlier token in memory.
            if (!string.IsNullOrEmpty(token))
            {
                _authToken = token;
                _logger.Information("AccountOperation.Authenticate set the token");
                return true;
            }
            return false;
        }


        /// <summary>
        /// Resets the password. Will make a call to the Galaxy endpoint to reset
        /// the password for the current account and email the user a link to reset their password.
        /// </summary>
        /// <returns>Status Code of server response </returns>
        /// <param name="email">GalaxyAccount token</param>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        private async Task<bool> ResetPassword(string emailId)
        {
            // The email is appended to the path as given. No auth token is sent, since the user
            // cannot sign in. The call reuses the 100 s registration timeout.
            var getResetPasswordUri = new Uri(new Uri(CachedGalaxyEndpoint), _commonsPrefixV1 + "/forgotpassword/" + emailId);
            var result = await _restClient.PostAsync<ReplyData>(getResetPasswordUri.ToString(), null, CancellationToken.None, RegisterNotificationsTimeoutInMilliseconds);
            return result.Result;
        }

        public virtual void ResetPassword(string email, Action<Exception> callback)
        {
            // Asked before any sign-in, so the client is refreshed here as Authenticate does.
            _restClient = MitetoClient;
            Task<bool> pushResult = null;
            try
            {
                // Only AggregateException is caught here. The false-result branch reports through
                // the callback and returns, so the callback is invoked exactly once on each path
                // that does not throw.
                Task.Run(() => pushResult = ResetPassword(email)).Wait();
                if (!pushResult.Result)
                {
                    _logger.Error($"{GetType()}.ResetPassword(email={email} failed becuase the HTTP push result returned false.");
                    callback(new Exception($"{GetType()}.ResetPassword email={email} Failure trying to send reset-password request."));
                    return;
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.ResetPassword(email={email} failed {ex.Flatten()}");
                callback(ex);
                return;
            }

            callback(null);
        }


        /// <summary>
        /// Register the device with the specified deviceId and serviceName.
        /// </summary>
        /// <returns>True on successful registration with Galaxy</returns>
        /// <param name="deviceId">Registration token to be associated with the device being registered for notifications.</param>
        /// <param name="serviceName">The GCM or APNS service </param>
        /// <exception cref="Exception">If the HTTP POST operation to register the event returns false, which means that the push failed for some reason.</exception>
        private async Task<bool> RegisterAsync(string deviceId, string serviceName)
        {
            var registerDeviceUri = new Uri(new Uri(CachedGalaxyEndpoint), _commonsPrefixV2 + "/registerDevice");
            var user = new JsonUserDevice()
            {
                tool = "gemini",
                platform = _platform,
                provider = serviceName,
                deviceId = deviceId
            };

            // Note: We're setting the timeout to be a higher-value than the RestClient default of 30 seconds.
            // Recent customer feedback caused us to revert/roll-forward back-end changes from Galaxy team,
            // but the device registration endpoint regularly takes >30 seconds after those changes.
            var result = await _restClient.PostAsync<ReplyData>(registerDeviceUri.ToString(), user, _authToken, CancellationToken.None, RegisterNotificationsTimeoutInMilliseconds);
            return result.Result;
        }


        /// <summary>
        /// Register the device with the specified deviceId and serviceName.
        /// </summary>
        /// <param name="deviceId">Registration token to be associated with the device being registered for notifications.</param>
        /// <param name="serviceName">The GCM or APNS service </param>
        /// <exception cref="Exception">If the HTTP POST operation to register the event returns false, which means that the push failed for some reason.</exception>
        public virtual void Register(string deviceId, string serviceName)
        {
            _logger.Information("GalaxyClient.Register() Registering device with registrationId: " + deviceId + " and serviceName " + serviceName);
            // These values are kept so that the parameterless Unregister() can later remove this
            // same registration.
            ServiceName = serviceName;
            DeviceId = deviceId;
            Task<bool> pushResult = null;
            try
            {
                // A non-Aggregate exception thrown on the false result below escapes to the
                // caller. Transport failures arrive as AggregateException and are reported only
                // through the messenger, and in that case nothing is thrown.
                Task.Run(() => pushResult = RegisterAsync(deviceId, serviceName)).Wait();
                if (!pushResult.Result)
                {
                    string message = $"{GetType()}.Register(deviceId={deviceId}, serviceName={serviceName} failed becuase the HTTP push result returned false.";
                    _logger.Error(message);
                    throw new Exception(message);
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.Register(deviceId={deviceId} serviceId={serviceName} failed with exception {ex.Flatten()}");
                // Listeners of RegisterForNotificationsFailedMessage are the only place a
                // network-level registration failure becomes visible.
                _messenger.Send(new RegisterForNotificationsFailedMessage($"{ex.Flatten()}"));
            }
            _logger.Information($"{GetType()}.Register successfully registered deviceId={deviceId} for serviceName={serviceName}");
        }

        /// <summary>
        /// Unregisters the device with the specified deviceId and serviceName.Modified to specifically not throw when DELETE returns false since DELETE should return true even if the given deviceId for serviceName was not in Galaxy DB.
        /// </summary>
        /// <returns>True on successful registration with Galaxy</returns>
        /// <param name="deviceId">Registration token to be unregistered.</param>
        /// <param name="serviceName">The GCM or APNS service </param>
        /// <exception cref="Exception">If the HTTP DELETE operation to register the event returns false, which means that the push failed for some reason.</exception>
        private async Task<bool> UnregisterAsync(string deviceId, string serviceName)
        {
            // Unregistering targets the same path as registration. The DELETE carries the same
            // JsonUserDevice body, so tool, platform and provider must match the values that were
            // registered.
            var unregisterDeviceUri = new Uri(new Uri(CachedGalaxyEndpoint), _commonsPrefixV2 + "/registerDevice");
            var user = new JsonUserDevice()
            {
                tool = "gemini",
                platform = _platform,
                provider = serviceName,
                deviceId = deviceId
            };
            var result = await _restClient.DeleteWithBodyAsync<ReplyData>(unregisterDeviceUri.ToString(), user, _authToken, CancellationToken.None, 100000);
            return result.Result;
        }


        public void Unregister()
        {
            // Uses the values stored by the last Register call. Both are null if Register has not
            // run on this instance.
            Unregister(DeviceId, ServiceName);
        }


        /// <summary>
        /// Unregister the device with the specified deviceId and serviceName.
        /// </summary>
        /// <param name="deviceId">Registration token to be unregistered.</param>
        /// <param name="serviceName">The GCM or APNS service </param>
        /// <exception cref="Exception">If the HTTP DELETE operation to register the event returns false, which means that the HTTP call failed for some reason.</exception>
        public virtual void Unregister(string deviceId, string serviceName)
        {
            _logger.Information("GalaxyClient.Register() Unregistering device with registrationId: " + deviceId + " and serviceName " + serviceName);
            Task<bool> deleteResult = null;
            try
            {
                Task.Run(() => deleteResult = UnregisterAsync(deviceId, serviceName)).Wait();
                if (!deleteResult.Result)
                {
                    string message = $"{GetType()}.Unregister(deviceId={deviceId}, serviceName={serviceName} failed becuase the HTTP DELETE result returned false.";
                    _logger.Error(message);
                    throw new Exception(message);
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.Unregister(deviceId={deviceId} serviceId={serviceName} failed with exception {ex.Flatten()}");
                // Unlike Register, unregister failures are rethrown to the caller.
                throw ex;
            }
            _logger.Information($"{GetType()}.Unregister successfully unregistered deviceId={deviceId} for serviceName={serviceName}");
        }



        /// <summary>
        /// Gets a list of JsonLimit objects from Galaxy
        /// </summary>
        /// <returns>List of JsonLimit - can be empty but never null.</returns>
        /// <param name="since"></param>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public IList<JsonLimit> GetLimits(long since)
        {
            // The organization is read from AccountService, which must be set, typically by DI,
            // before any organization-scoped call.
            var orgId = AccountService.CurrentOrganizationId;
            List<JsonLimit> list = null;
            try
            {
                // This reads CurrentOrganizationId again rather than using orgId. If the
                // organization changes between the two reads, the request goes to the newer one.
                Task.Run(async () => list = await GetLimitsFromWeb(since, AccountService.CurrentOrganizationId)).Wait();
                return list;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetLimits(since={since}) failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="since"></param>
        /// <param name="currentOrgId"></param>
        /// <returns></returns>
        public async Task<List<JsonLimit>> GetLimitsFromWeb(long since, string currentOrgId)
        {
            // "since" is passed straight through as a query value. Its unit and meaning are set by
            // the server.
            var projectsLimitsUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{currentOrgId}/limits/?since={since}");
            var url = projectsLimitsUri.ToString();
            return await _restClient.GetAsync<List<JsonLimit>>(url, _authToken, CancellationToken.None, 100000);
        }


        /// <summary>
        /// Gets a list of Software Versions from Galaxy
        /// </summary>
        /// <returns>List of JsonSoftwareVersion - can be empty but never null.</returns>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public virtual IList<JsonSoftwareVersion> GetSoftwareVersions()
        {
            List<JsonSoftwareVersion> list = null;
            try
            {
                Task.Run(async () => list = await GetSoftwareVersionsFromWeb()).Wait();
                return list;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetSoftwareVersions() failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <returns></returns>
        public async Task<List<JsonSoftwareVersion>> GetSoftwareVersionsFromWeb()
        {
            // Unauthenticated - do NOT include the _authToken
            var client = MitetoClient;
            var softwareUri = new Uri(new Uri(CachedGalaxyEndpoint), _uriPrefix + "/software");
            var url = softwareUri.ToString();
            return await client.GetAsync<List<JsonSoftwareVersion>>(url, null, CancellationToken.None, 100000);
        }

        /// <summary>
        /// Gets the configuration from Galaxy
        /// </summary>
        /// <returns>The configuration from Galaxy, or null if request returns an error.</returns>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public JsonConfigurationContainer GetConfiguration()
        {
            JsonConfigurationContainer container = null;
            try
            {
                Task.Run(async () => container = await GetConfigurationFromWeb()).Wait();
                return container;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetConfiguration() failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        public async Task<JsonConfigurationContainer> GetConfigurationFromWeb()
        {
            var configUri = new Uri(new Uri(CachedGalaxyEndpoint), _uriPrefix + "/config");
            var url = configUri.ToString();
            // Configuration is requested with no auth token.
            return await _restClient.GetAsync<JsonConfigurationContainer>(url, null, CancellationToken.None, 100000);
        }

        /// <summary>
        /// Gets a list of JsonTestSetups from Galaxy but the response contains the Vertex Primitive
        /// IDs only
        /// </summary>
        /// <returns>List of JsonTestSetup - can be empty but never null.</returns>
        /// <param name="since"></param>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public virtual IList<JsonTestSetup> GetTestSetups(long since)
        {
            try
            {
                List<JsonTestSetup> list = null;
                Task.Run(async () => list = await GetTestSetupsFromWeb(AccountService.CurrentOrganizationId, since)).Wait();
                return list;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetTestSetups(since={since}) failed {ex.Flatten()}");
                throw ex;
            }
        }


        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="since"></param>
        public async Task<List<JsonTestSetup>> GetTestSetupsFromWeb(string orgId, long since)
        {
            var testSetupUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{orgId}/testSetups/?since={since}");
            var url = testSetupUri.ToString();
            return await _restClient.GetAsync<List<JsonTestSetup>>(url, _authToken, CancellationToken.None, 100000);
        }



        /// <summary>
        /// Gets a list of JsonProject that the current logged in account has permissions to from Galaxy.
        /// </summary>
        /// <returns>List of JsonProjectSummary - can be empty but never null.</returns>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public virtual IList<JsonProjectSummary> GetProjects()
        {
            try
            {
                List<JsonProjectSummary> list = null;
                Task.Run(async () => list = await GetProjectsFromWeb(AccountService.CurrentOrganizationId)).Wait();
                return list;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetProjects() failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        public async Task<List<JsonProjectSummary>> GetProjectsFromWeb(string orgId)
        {
            // This path is built without _uriPrefix, so it does not follow changes to that
            // constant. It ends in "/", whereas GetProjectsAsync omits the slash.
            var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), "/api/v2/organizations/" + orgId + "/projects/");
            var url = projectUri.ToString();
            return await _restClient.GetAsync<List<JsonProjectSummary>>(url, _authToken, CancellationToken.None, 100000);
        }

        /// <summary>
        /// Gets a JsonProject from Galaxy that contains the tests without primitive information
        /// </summary>
        /// <returns>JsonProject with data that can be directly assigned to the database</returns>
        /// <param name="projectUid"></param>
        /// <param name="since"></param>
        /// <exception cref="AggregatedException">Contains inner exceptions for deserialization, web exceptions and more. </exception>
        public virtual JsonProject GetProject(string projectUid, long since)
        {
            JsonProject project = null;
            try
            {
                Task.Run(async () => project = await GetProjectFromWeb(AccountService.CurrentOrganizationId, projectUid, since)).Wait();
                return project;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetProject(projectUid={projectUid}, since={since} failed {ex.Flatten()}");
                throw ex;
            }

        }

        /// <summary>
        /// Async version
        /// </summary>
        public async Task<JsonProject> GetProjectFromWeb(string orgId, string projectId, long since)
        {
            var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{orgId}/projects/{projectId}/?since={since}");
            var url = projectUri.ToString();
            return await _restClient.GetAsync<JsonProject>(url, _authToken, CancellationToken.None, 100000);
        }

        public IList<JsonOrganization> GetOrganizations()
        {
            try
            {
                List<JsonOrganization> list = null;
                Task.Run(async () => list = await GetOrganizationsFromWeb()).Wait();
                return list;
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.GetOrganizations() failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        public async Task<List<JsonOrganization>> GetOrganizationsFromWeb()
        {
            var url = new Uri(new Uri(CachedGalaxyEndpoint), _uriPrefix + "/organizations/").ToString();
            return await _restClient.GetAsync<List<JsonOrganization>>(url, _authToken, CancellationToken.None, 100000);
        }

        /// <summary>
        /// Archive the given project
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="projectUid">projectUid token to be archived.</param>
        /// <exception cref="Exception">If the HTTP DELETE operation to archive the project returns false.</exception>
        public void ArchiveProject(string projectUid)
        {
            var orgId = AccountService.CurrentOrganizationId;
            // The log text names ArchiveLimit, but this method archives a project.
            _logger.Information("GalaxyClient.ArchiveLimit() archiving project " + projectUid + " in org " + orgId);
            Task<bool> deleteResult = null;
            try
            {
                // orgId is captured once above, so the request, the error message and the success
                // log all refer to the same organization.
                Task.Run(() => deleteResult = ArchiveProjectAsync(orgId, projectUid)).Wait();
                if (!deleteResult.Result)
                {
                    string message = $"{GetType()}.ArchiveProject(projectUid={projectUid} failed because the HTTP DELETE result returned false.";
                    _logger.Error(message);
                    throw new Exception(message);
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.ArchiveProject(projectUid={projectUid} failed with exception {ex.Flatten()}");
                throw ex;
            }
            _logger.Information($"{GetType()}.ArchiveProject successfully archived projectUid={projectUid} for org={orgId}");
        }


        /// <summary>
        /// Archive the given project
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="projectUid">projectUid token to be archived.</param>
        /// <exception cref="Exception">If the HTTP DELETE operation to archive the project returns false.</exception>
        private async Task<bool> ArchiveProjectAsync(string orgId, string projectUid)
        {
            var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{orgId}/projects/{projectUid}/");
            var url = projectUri.ToString();
            // Archiving is an HTTP DELETE on the resource path. A reply whose Result is false is
            // turned into an exception by the caller.
            var result = await _restClient.DeleteAsync<ReplyData>(url, _authToken, CancellationToken.None, 100000);
            return result.Result;
        }


        private async Task<bool> ArchiveLimitAsync(string orgId, string limitUid)
        {
            var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{orgId}/limits/{limitUid}/");
            var url = projectUri.ToString();
            var result = await _restClient.DeleteAsync<ReplyData>(url, _authToken, CancellationToken.None, 100000);
            return result.Result;
        }

        /// <summary>
        /// Archive the given limit
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="limitUid">limitUid token to be archived.</param>
        /// <exception cref="Exception">If the HTTP DELETE operation to archive the limit returns false.</exception>
        public virtual void ArchiveLimit(string limitUid)
        {
            var orgId = AccountService.CurrentOrganizationId;
            _logger.Information("GalaxyClient.ArchiveLimit() archiving limit " + limitUid + " in org " + orgId);
            Task<bool> deleteResult = null;
            try
            {
                Task.Run(() => deleteResult = ArchiveLimitAsync(orgId, limitUid)).Wait();
                if (!deleteResult.Result)
                {
                    string message = $"{GetType()}.ArchiveLimit(limitUid={limitUid} failed because the HTTP DELETE result returned false.";
                    _logger.Error(message);
                    throw new Exception(message);
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.ArchiveLimit(limitUid={limitUid} failed with exception {ex.Flatten()}");
                throw ex;
            }
            _logger.Information($"{GetType()}.ArchiveLimit successfully archived limitUid={limitUid} for org={orgId}");
        }


        private async Task<bool> ArchiveTestSetupAsync(string orgId, string testSetupUid)
        {
            var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{orgId}/testSetups/{testSetupUid}/");
            var url = projectUri.ToString();
            var result = await _restClient.DeleteAsync<ReplyData>(url, _authToken, CancellationToken.None, 100000);
            return result.Result;
        }

        /// <summary>
        /// Archive the given TestSetup
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="testSetupUid">testSetupUid token to be archived.</param>
        /// <exception cref="Exception">If the HTTP DELETE operation to archive the testSetup returns false.</exception>
        public virtual void ArchiveTestSetup(string testSetupUid)
        {
            var orgId = AccountService.CurrentOrganizationId;
            _logger.Information("GalaxyClient.ArchiveTestSetup() archiving limit " + testSetupUid + " in org " + orgId);
            Task<bool> deleteResult = null;
            try
            {
                Task.Run(() => deleteResult = ArchiveTestSetupAsync(orgId, testSetupUid)).Wait();
                if (!deleteResult.Result)
                {
                    string message = $"{GetType()}.ArchiveLimit(testSetupUid={testSetupUid} failed because the HTTP DELETE result returned false.";
                    _logger.Error(message);
                    throw new Exception(message);
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.ArchiveLimit(testSetupUid={testSetupUid} failed with exception {ex.Flatten()}");
                throw ex;
            }
            _logger.Information($"{GetType()}.ArchiveLimit successfully archived testSetupUid={testSetupUid} for org={orgId}");
        }


        /// <summary>
        /// Put the given project back into Galaxy
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="jsonProject">project being pushed to Galaxy</param>
        /// <exception cref="Exception">If the HTTP PUT operation returns false.</exception>
        public void PutProject(JsonProject jsonProject)
        {
            Task<bool> pushResult = null;
            try
            {
                // The project's own uuid selects the resource path, and the whole object is sent
                // as the body. jsonProject must therefore be non-null with a uuid set.
                Task.Run(() => pushResult = PutProjectWeb(AccountService.CurrentOrganizationId, jsonProject.uuid, jsonProject)).Wait();

                if (!pushResult.Result)
                {
                    // This exception is thrown directly rather than wrapped, so it bypasses the
                    // AggregateException handler below and is not logged by this method.
                    throw new Exception($"{GetType()}.PutProject JsonProject={jsonProject} Failed to push project {jsonProject.uuid} org={AccountService.CurrentOrganizationId}");
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.PutProject(project={jsonProject} failed {ex.Flatten()}");
                throw ex;
            }
        }


        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="selectedOrg"></param>
        /// <param name="projectId"></param>
        /// <param name="jsonProject"></param>
        /// <returns></returns>
        private async Task<bool> PutProjectWeb(string selectedOrg, string projectId, JsonProject jsonProject)
        {
            var url = new Uri(new Uri(CachedGalaxyEndpoint), "/api/v2/organizations/" + selectedOrg + "/projects/" + projectId).ToString();
            // The doc comments call this a PUT, but the request is sent with PostAsync.
            var reply = await _restClient.PostAsync<ReplyData>(url, jsonProject, _authToken, CancellationToken.None, 100000);
            return reply.Result;
        }


        /// <summary>
        /// Put the given TestSetup back into Galaxy
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="jsonTestSetup">testSetup being pushed to Galaxy</param>
        /// <exception cref="Exception">If the HTTP PUT operation returns false.</exception>
        public virtual void PutTestSetup(JsonTestSetup jsonTestSetup)
        {
            Task<bool> pushResult = null;
            try
            {
                Task.Run(() => pushResult = PutTestSetupWeb(AccountService.CurrentOrganizationId, jsonTestSetup)).Wait();

                if (!pushResult.Result)
                {
                    throw new Exception($"{GetType()}.PutTestSetup jsonTestSetup={jsonTestSetup} Failed to push test setup");
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.PutTestSetup(jsonTestSetups={jsonTestSetup} failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="selectedOrg"></param>
        /// <param name="jsonTestSetup"></param>
        /// <returns></returns>
        private async Task<bool> PutTestSetupWeb(string selectedOrg, JsonTestSetup jsonTestSetup)
        {
            // Test setups are posted to the collection path, not to a per-uuid path. The server
            // identifies the item from the body.
            var url = new Uri(new Uri(CachedGalaxyEndpoint), "/api/v2/organizations/" + selectedOrg + "/testSetups/").ToString();
            var reply = await _restClient.PostAsync<ReplyData>(url, jsonTestSetup, _authToken, CancellationToken.None, 100000);
            return reply.Result;
        }


        /// <summary>
        /// PUT the given Limit back into Galaxy
        /// </summary>
        /// <returns>True on successful deletion</returns>
        /// <param name="jsonLimit">limit being pushed to Galaxy</param>
        /// <exception cref="Exception">If the HTTP PUT operation returns false.</exception>
        public virtual void PutLimit(JsonLimit jsonLimit)
        {
            Task<bool> pushResult = null;
            try
            {
                Task.Run(() => pushResult = PutLimitWeb(AccountService.CurrentOrganizationId, jsonLimit)).Wait();

                if (!pushResult.Result)
                {
                    throw new Exception($"{GetType()}.PutLimit jsonLimit={jsonLimit} Failed to push test limit");
                }
            }
            catch (AggregateException ex)
            {
                _logger.Error($"{GetType()}.PutLimit(jsonLimit={jsonLimit} failed {ex.Flatten()}");
                throw ex;
            }
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="selectedOrg"></param>
        /// <param name="jsonLimit"></param>
        /// <returns></returns>
        private async Task<bool> PutLimitWeb(string selectedOrg, JsonLimit jsonLimit)
        {
            // api/v2/organizations/{selectedOrg}/limits/
            var url = new Uri(new Uri(CachedGalaxyEndpoint), "/api/v2/organizations/" + selectedOrg + "/limits/").ToString();
            var reply = await _restClient.PostAsync<ReplyData>(url, jsonLimit, _authToken, CancellationToken.None, 100000);
            return reply.Result;
        }

        /// <summary>
        /// This method has an empty body.
        /// </summary>
        protected internal virtual void Delete(string endpoint, params object[] argsRest)
        {
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <returns></returns>
        public async Task<IList<JsonProjectSummary>> GetProjectsAsync()
        {
            // The organization is read at call time. This path has no trailing slash.
            var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), "/api/v2/organizations/" + AccountService.CurrentOrganizationId + "/projects");
            var url = projectUri.ToString();
            return await _restClient.GetAsync<List<JsonProjectSummary>>(url, _authToken, CancellationToken.None, 100000);
        }

        /// <summary>
        /// Async version
        /// </summary>
        /// <param name="projectUid"></param>
        /// <param name="since"></param>
        /// <returns></returns>
        public async Task<JsonProject> GetProjectAsync(string projectUid, long since)
        {
            JsonProject jsonProject = null;

            try 
            {
                var projectUri = new Uri(new Uri(CachedGalaxyEndpoint), $"{_uriPrefix}/organizations/{AccountService.CurrentOrganizationId}/projects/{projectUid}/?since={since}");
                var url = projectUri.ToString();

                jsonProject = await _restClient.GetAsync<JsonProject>(url, _authToken, CancellationToken.None, 100000);
                // The uuid is overwritten with the requested id, so callers can rely on it
                // matching projectUid even if the response omits it. A null response throws here
                // and is caught below.
                jsonProject.uuid = projectUid;
            }
            catch(LANLADORApiRequestFailedException ex)
            {
                _logger.Error($"{GetType()}.GetProjectAsync failed with LANLADORApiRequestFailedException Exception={ex}");
            }
            catch(Exception ex)
            {
                _logger.Error($"{GetType()}.GetProjectAsync failed with Exception Exception={ex}");
            }

            return jsonProject;
        }

        /// <summary>
        /// Clears the auth token from memory. Use with caution!
        /// </summary>
        public void ClearToken()
        {
            // The token is cleared to an empty string, not null. Authorized requests after this
            // carry an empty token until the next successful Authenticate.
            _authToken = string.Empty;
        }
    }
}

/*
 * Wraps the server's account endpoints behind IAccountOperation. Each method builds an absolute
 * URL from the base URL and a path, sends it through the injected IRestClient, and turns the reply
 * into a bool, a list or null. Authenticate must succeed first, because it stores the returned
 * token in ApplicationConstants.AuthenticationToken, and every other method passes that shared
 * value as its credential. All methods except SendPasswordReset catch exceptions and return false
 * or null; API failures in the device methods are swallowed without logging. SendPasswordReset
 * lets failures reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.DataStorage;
using LANLADOR.AppShell.DAL.DataStorage.Result;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.DAL.Interfaces.SyncOperations;
using LANLADOR.AppShell.Services;
using LANLADOR.AppShell.Services.Interfaces;
using Newtonsoft.Json;

namespace LANLADOR.AppShell.DAL.MitetoClient
{
    /// <summary>
    /// Server calls for sign-in, organization lookup, push device registration and password reset.
    /// Every URL is built on ApplicationConstants.MitetoBaseUrl, so that value must be an absolute
    /// URI before any call, or the Uri constructor throws.
    /// </summary>
    public class AccountOperation : IAccountOperation
    {
        /// <summary>
        /// 25 seconds, used only for sign-in and password reset; the other calls pass 100000 ms
        /// (100 seconds) inline.
        /// </summary>
        private const int AuthenticationTimeoutInMilliseconds = 25000;

        private readonly ILogger _logger;

        private readonly IRestClient _restClient;

        public AccountOperation( IRestClient restClient, ILogger logger )
        {
            _restClient = restClient;
            _logger = logger;
        }

        public async Task<bool> Authenticate ( string username, string password )
        {
            try
            {
                var url = new Uri( new Uri( ApplicationConstants.MitetoBaseUrl ), string.Format( "{0}/authenticate/", ApplicationConstants.UriPrefix ) ).ToString();

                var loginData = new Dictionary<string, string>
                {
                    { "email", username },
                    { "password", password }
                };

                // The credential argument is null because no token exists before sign-in, and the
                // reply body is read as the bare token string.
                var token = await _restClient.PostAsync<string>( url, loginData, null, CancellationToken.None, AuthenticationTimeoutInMilliseconds );

                _logger.Information( string.Format( "Account Operation: Authenticate url: {0}", url ), null, "Authenticate" );
                _logger.Information( string.Format( "Account Operation: Authenticate email: {0}", username ), null, "Authenticate" );

                // Only whether a token arrived is logged, never the token itself; SerializeObject
                // wraps the chosen phrase in JSON quotes.
                var jsonStr = JsonConvert.SerializeObject( string.IsNullOrEmpty( token ) ? "no token" : "token received" );

                _logger.Debug( string.Format( "Account Operation: Authenticate Result : {0}", jsonStr ),
                    null, "Authenticate" );

                // A null or empty token counts as a failed sign-in: control falls through to
                // return false and the stored token is left as it was.
                if( !string.IsNullOrEmpty( token ) )
                {
                    // Process-wide static state that every later call in this class reads, so a
                    // second successful sign-in replaces the credential for all of them.
                    ApplicationConstants.AuthenticationToken = token;
                    return true;
                }
            }
            catch( LANLADORApiRequestFailedException ex )
            {
                _logger.Exception( "Authentication : miteTo API Error", ex, GetType(), "Authenticate" );
            }
            catch( Exception ex )
            {
                _logger.Exception( "Authenticate : general error", ex, GetType(), "Authenticate" );
            }

            return false;
        }

        public async Task<List<Organization>> GetOrganizations()
        {
            try
            {
                var url = new Uri( new Uri( ApplicationConstants.MitetoBaseUrl ), string.Format( "{0}/organizations/", ApplicationConstants.UriPrefix ) ).ToString();
                var result = await _restClient.GetAsync<List<Organization>>( url, ApplicationConstants.AuthenticationToken, CancellationToken.None, 100000 );
                return result;
            }
            catch ( LANLADORApiRequestFailedException e)
            {
                _logger.Exception( "AccountSyncOperation : GetOrganizations LANLADORApiRequestFailedException Error ", e, GetType(), "GetOrganizations" );
            }
            catch ( Exception e)
            {
                _logger.Exception( "AccountSyncOperation : GetOrganizations Error ", e, GetType(), "GetOrganizations");
            }

            // Null signals a failed request, as distinct from an empty list returned by the
            // server, so callers must check for it.
            return null;
        }

        /// <summary>
        /// Registers the device.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <returns>True if the request succeeded.</returns>
        public async Task<bool> RegisterDevice ( string token )
        {
            try
            {
                // The push token goes into the path as given, so UnRegisterDevice must receive the
                // same string to address the matching resource.
                var url = new Uri( new Uri( ApplicationConstants.MitetoBaseUrl ), string.Format( "{0}/registerDevice/{1}", ApplicationConstants.UriPrefix, token ) ).ToString();
                await _restClient.GetAsync<string>( url, ApplicationConstants.AuthenticationToken, CancellationToken.None, 100000 );
                // Success means only that no exception was thrown; the string reply is discarded.
                return true;
            }
            catch ( LANLADORApiRequestFailedException )
            {
                // error registering device
            }
            catch ( Exception e )
            {
                _logger.Exception( "AccountSyncOperation : RegisterDevice Error ", e, GetType(), "RegisterDevice" );
            }

            return false;
        }

        public async Task<bool> RegisterDevice(string token, IRemoteNotificationContext notificationContext)
        {
            try
            {
                // Uses CommonUriPrefix instead of UriPrefix and carries the token in the request
                // body rather than in the path.
                var url = new Uri(new Uri(ApplicationConstants.MitetoBaseUrl), string.Format("{0}/registerDevice", ApplicationConstants.CommonUriPrefix)).ToString();

                var registration = new JsonRegisterDevice(notificationContext, token);

                await _restClient.PostAsync<string>(url, registration, ApplicationConstants.AuthenticationToken, CancellationToken.None, 100000);
                return true;
            }
            catch (LANLADORApiRequestFailedException)
            {
                // error registering device
            }
            catch (Exception e)
            {
                _logger.Exception("RegisterDevice : RegisterDevice Error ", e, GetType(), "RegisterDevice");
            }

            return false;
        }

        /// <summary>
        /// Unregisters the device.
        /// </summary>
        /// <param name="token">Token.</param>
        /// <returns>True if the request succeeded.</returns>
        public async Task<bool> UnRegisterDevice ( string token )
        {
            try
            {
                // Same URL as the one-argument RegisterDevice; only the DELETE verb makes this a
                // removal.
                var url = new Uri( new Uri( ApplicationConstants.MitetoBaseUrl ), string.Format( "{0}/registerDevice/{1}", ApplicationConstants.UriPrefix, token ) ).ToString();
                await _restClient.DeleteAsync<string>( url, ApplicationConstants.AuthenticationToken, CancellationToken.None, 100000 );
                return true;
            }
            catch ( LANLADORApiRequestFailedException )
            {
                // error unregistering device
            }
            catch ( Exception e )
            {
                _logger.Exception( "AccountSyncOperation : RegisterDevice Error ", e, GetType(), "UnRegisterDevice" );
            }

            return false;
        }

        public async Task<bool> UnRegisterDevice(string token, IRemoteNotificationContext notificationContext)
        {
            try
            {
                var url = new Uri(new Uri(ApplicationConstants.MitetoBaseUrl), string.Format("{0}/registerDevice", ApplicationConstants.CommonUriPrefix)).ToString();

                var registration = new JsonRegisterDevice(notificationContext, token);

                // Sends the same registration payload that the two-argument RegisterDevice posts,
                // but with the DELETE verb.
                await _restClient.DeleteWithBodyAsync<string>(url, registration, ApplicationConstants.AuthenticationToken, CancellationToken.None, 100000);
                return true;
            }
            catch (LANLADORApiRequestFailedException)
            {
                // error unregistering device
            }
            catch (Exception e)
            {
                _logger.Exception("RegisterDevice : RegisterDevice Error ", e, GetType(), "UnRegisterDevice");
            }

            return false;
        }

        public async Task<bool> SendPasswordReset( string email, CancellationToken token = default(CancellationToken) )
        {
            var url = new Uri( new Uri( ApplicationConstants.MitetoBaseUrl ), string.Format("/sendResetEmail/{0}", email ) ).ToString();
            _logger.Information( string.Format( "{0}About to request a password reset at endpoint {1} ", GetType(), url), null, "SendPasswordReset" );
            // There is no try block, so network or API errors propagate to the caller. Unlike the
            // other methods, which pass CancellationToken.None, this honours the caller's token.
            // The posted body is an empty form.
            var result = await _restClient.PostAsync<ReplyData>( url, new Dictionary<string, string>(), ApplicationConstants.AuthenticationToken, token, AuthenticationTimeoutInMilliseconds );

            if ( !result.Result )
            {
                _logger.Error( string.Format( "{0} (email={1} failed becuase the HTTP push result returned false.", GetType(), email ), null, "SendPasswordReset" );
            }
            // The server's Result flag is the return value, and a false reply is logged as an
            // error first.
            return result.Result;
        }

        /// <summary>
        /// Public, static and not readonly, so any code can reassign it.
        /// </summary>
        public static string URL_PREFIX_RESET_PASSWORD_KEY = "forgotPassword";
    }
}

/*
 * Sends HTTP requests and turns the replies into typed results. Each public verb method builds an
 * HttpRequestMessage through CreateHttpRequestMessage and hands it to SendRequest. SendRequest
 * applies the per-call timeout, checks the status and converts the body according to the requested
 * type: a raw string, ReplyData, or Json.NET deserialization. Verbose logging is gated by
 * EnhancedLogging, which the constructor seeds from preferences and a messenger subscription
 * updates later. Log lines pass tokens through MaskToken instead of printing them.
 */
using Newtonsoft.Json;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Gemini.Services;
using Gemini.ViewModels;
using LANLADOR.AppShell.Services.Interfaces;
using ILogger = LANLADOR.AppShell.Services.Interfaces.ILogger;

namespace Gemini.Client
{
    /// <summary>
    /// Holds a reply body that SendRequest returns unparsed when T is ReplyData. Result is only
    /// ever set to true there, because a failing status throws earlier in SendRequest.
    /// </summary>
    public class ReplyData
    {
        public bool Result { get; set; }
        public string Message { get; set; }

        public ReplyData()
        {
        }
    }

    /// <summary>
    /// JSON REST client. Every public call checks connectivity first, then sends through one shared
    /// HttpClient, and wraps any failure in LANLADORApiRequestFailedException after logging it.
    /// </summary>
    public class RestClient : IRestClient
    {
        private readonly IConnectivity _connectivity;

        private readonly ILogger _logger;

        /// <summary>
        /// One client serves every call made on this instance. Its own Timeout stays at the
        /// 100-second default, so a per-call timeout above 100000 ms still ends at 100 seconds.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        /// <summary>
        /// Json.NET serializer with default settings, used for every typed reply that is neither a
        /// string nor ReplyData.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();

        private readonly IMessenger _messenger;
        private IPreferencesService _preferences;

        /// <summary>
        /// Gates all verbose logging. Every check reads .Value, so the flag must stay non-null.
        /// </summary>
        public bool? EnhancedLogging { get; set; } = false;

        private string _className = "";

        public RestClient(IConnectivity connectivity,  IMessenger messenger, IPreferencesService prefs, ILogger logger)
        {
            _connectivity = connectivity;
            _logger = logger;
            // Full runtime type name, used as the prefix of each verbose log line.
            _className =GetType().ToString();
            _messenger = messenger;
            _preferences = prefs;
            // When no preferences service is given, verbose logging stays off until a messenger
            // update arrives.
            if (_preferences != null) EnhancedLogging = _preferences.LogAllSyncCalls;
            else EnhancedLogging = false; 

            // Updates the logging flag whenever a SyncLoggingLevelChangedMessage is sent; with a
            // null messenger there is no subscription.
            _messenger?.Register<Shared.SyncLoggingLevelChangedMessage>(this, (msg) => {
                EnhancedLogging = msg.LogAllRequests;
            });
        }


        /// <summary>
        /// The default timeout of 100000 ms matches the interface defaults. Failures arrive here
        /// already wrapped by SendRequest, so the caller sees two layers of
        /// LANLADORApiRequestFailedException.
        /// </summary>
        public async Task<T> GetAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeoutInMilliseconds = 100000)
        {
            try
            {
                // A connectivity failure never reaches SendRequest, so it is wrapped only once:
                // the outer message is "RestClient : GetAsync" and the inner exception is
                // NetworkConnectivityFailedException.
                CheckConnectivity("GetAsync");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Get);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch(Exception ex)
            {
                _logger.Information($"RestClient : GetAsync url: {url}");
                _logger.Information($"RestClient : GetAsync authenticationToken: {MaskToken(authenticationToken)}");
                // Because ex.Message is copied, a failure from SendRequest surfaces with the
                // message "Request Failed: ", and the real cause sits at
                // InnerException.InnerException.
                var requestFailedEx = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : GetAsync ", requestFailedEx);
                throw requestFailedEx;
            }
        }
        

        public async Task<T> DeleteAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeoutInMilliseconds = 100000)
        {
            try{
                CheckConnectivity("DeleteAsync");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Delete);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch(Exception ex)
            {
                _logger.Information($"RestClient : DeleteAsync url: {url}");
                _logger.Information($"RestClient : DeleteAsync authenticationToken: {MaskToken(authenticationToken)}");
                var requestFailedEx = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : DeleteAsync ", requestFailedEx);
                throw requestFailedEx;
            }
        }

        public async Task<T> DeleteWithBodyAsync<T>(string url, object contentObject, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeoutInMilliseconds = 100000)
        {
            try{
                CheckConnectivity("DeleteWithBodyAsync");
                // The object is sent as UTF-8 JSON; a null object serializes to the text null.
                HttpContent content = new StringContent(JsonConvert.SerializeObject(contentObject), System.Text.Encoding.UTF8, "application/json");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Delete, content);
                // The log shows contentObject.ToString(), not its JSON, so a type without a
                // ToString override logs only its type name.
                if (EnhancedLogging.Value) LogHttpCalls("DeleteWithBodyAsync", contentObject);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch(Exception ex)
            {
                _logger.Information($"RestClient : DeleteWithBodyAsync url: {url} contentObject: {contentObject} authenticationToken: {MaskToken(authenticationToken)}");
                var requestFailedEx = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : DeleteWithBodyAsync ", requestFailedEx);
                throw requestFailedEx;
            }
        }


        public async Task<T> PostAsync<T>(string url, Dictionary<string, string> parameters, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeoutInMilliseconds = 100000)
        {
            try
            {
                CheckConnectivity("PostAsync");
                // Sends the dictionary as a form-encoded body. A null dictionary makes this
                // constructor throw, and the exception is caught and wrapped below.
                HttpContent content = new FormUrlEncodedContent(parameters);
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Post, content);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
                _logger.Information($"{GetType()} : PostAsync url: {url} parameters authenticationToken: {MaskToken(authenticationToken)} cancellationToken");
                var requestFailedEx = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : PostAsync ", requestFailedEx);
                throw requestFailedEx;
            }
        }


        public async Task<T> PostAsync<T>(string url, object contentObject, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeoutInMilliseconds = 100000 )
        {
            try
            {
                CheckConnectivity("PostAsync");
                HttpContent content = new StringContent(JsonConvert.SerializeObject(contentObject), System.Text.Encoding.UTF8, "application/json");

                // Logged before the request is built, so the body still reaches the verbose log
                // even when the URL turns out to be invalid.
                if (EnhancedLogging.Value) LogHttpCalls("PostAsync<T>", contentObject);

                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Post, content);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);

            }
            catch (Exception ex)
            {
                _logger.Information($"RestClient : PostAsync url: {url}");
                _logger.Information($"RestClient : PostAsync authenticationToken: {MaskToken(authenticationToken)}");
                var requestFailedEx = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : PostAsync ", requestFailedEx);
                throw requestFailedEx;
            }
        }

        /// <summary>
        /// Posts with no body. A call that passes only a URL and a string selects this overload and
        /// treats that string as the token.
        /// </summary>
        public async Task<T> PostAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = default(CancellationToken), double timeoutInMilliseconds = 100000)
        {
            try{
                CheckConnectivity("PostAsync");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Post);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
                _logger.Information($"RestClient : PostAsync url: {url} authenticationToken: {MaskToken(authenticationToken)}");
                var requestFailedEx = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : PostAsync ", requestFailedEx);
                throw requestFailedEx;
            }
        }

        private static string MaskToken(string authenticationToken)
        {
            return string.IsNullOrEmpty(authenticationToken) ? "<none>" : "<redacted>";
        }

        private void CheckConnectivity(string methodName = "")
        {
            // Checked before any request is built. When offline, nothing is sent, and the calling
            // method's catch block wraps this exception.
            if (!_connectivity.IsConnected)
            {
                throw new NetworkConnectivityFailedException("RestClient : " + methodName);
            } else if ( EnhancedLogging.Value) LogHttpCalls("CheckConnectivity", methodName, "OK");
        }

        /// <summary>
        /// Name of the request header that carries the auth token.
        /// </summary>
        private const string Auth_Header = "X-User-Auth";

        private HttpRequestMessage CreateHttpRequestMessage(string authToken, string url, HttpMethod methodType, HttpContent content = null)
        {
            var message = new HttpRequestMessage
            {
                Content = content,
                Method = methodType,
                RequestUri = new Uri(url)
            };

            // A null or empty token means the request goes out with no auth header.
            if (!string.IsNullOrEmpty(authToken))
            {
                message.Headers.Add(Auth_Header, authToken);
            }

            return message;
        }

        private async Task<T> SendRequest<T>(HttpRequestMessage message, CancellationToken token, double timeoutMs)
        {
            //have to link cancellation tokens so token handling works with timeouts which are cancellations
            CancellationTokenSource combinedCts = CancellationTokenSource.CreateLinkedTokenSource(token);
            try
            {
                // Example: with the default of 100000, the linked source cancels after 100 seconds
                // unless the caller's token cancels first; a value of -1 disables the timer.
                combinedCts.CancelAfter((int)timeoutMs);

                // Only the content headers are logged, and they are null for a bodiless request,
                // so the auth header on the request itself is not printed.
                if(EnhancedLogging.Value) LogHttpCalls("SendRequest: HTTP Request", $"URI->{message.RequestUri} METHOD->{message.Method}", message.Content?.Headers, token, timeoutMs);

                // SendAsync with its default completion option buffers the whole body, so the body
                // can be read more than once below.
                var response = await _client.SendAsync(message, combinedCts.Token);

                if (EnhancedLogging.Value)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    // String replies are logged masked, so their text does not appear. Other
                    // bodies are logged in full before the status check, so error replies are
                    // visible too.
                    LogHttpCalls("SendRequest: HTTP Response", $"URI->{message.RequestUri} METHOD->{message.Method}", response, typeof(T) == typeof(string) ? MaskToken(responseString) : responseString);
                }

                // Any non-2xx status throws HttpRequestException here, after logging but before
                // the body is converted.
                response.EnsureSuccessStatusCode();

                // A string result returns the body as-is, with no JSON parsing.
                if (typeof(T) == typeof(string))
                {
                    var retVal = await response.Content.ReadAsStringAsync();
                    if (EnhancedLogging.Value)
                    {
                        LogHttpCalls("SendRequest: JSON response-->> [typeof(string)]", $"URI->{message.RequestUri} METHOD->{message.Method}", MaskToken(retVal));
                    }
                    return (T)(object)retVal;
                }

                if (typeof(T) == typeof(ReplyData))
                {
                    var retVal = await response.Content.ReadAsStringAsync();
                    if (EnhancedLogging.Value)
                    {
                        LogHttpCalls("SendRequest JSON response-->> [typeof(ReplyData)]", $"URI->{message.RequestUri} METHOD->{message.Method}", retVal);
                    }
                    // Example: a 200 reply with the body ok yields Result true and Message "ok".
                    return (T)(object)new ReplyData { Result = true, Message = retVal };
                }

                // Every other T is deserialized straight from the response stream without an
                // intermediate string; the readers are disposed when this block exits.
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                        {
                            T retVal = _serializer.Deserialize<T>(jsonTextReader);

                            if (EnhancedLogging.Value)
                            {
                                // A list is logged one element per line through the IList
                                // overload; any other value logs its ToString.
                                if (retVal is IList)
                                {
                                    var ilist = (IList)retVal;

                                    if (EnhancedLogging.Value) LogHttpCalls(ilist, "SendRequest JSON response [typeof(IList)]", $"URI->{message.RequestUri} METHOD->{message.Method}");
                                }
                                else
                                {
                                    LogHttpCalls("SendRequest JSON response-->> [typeof(all else)]", $"URI->{message.RequestUri} METHOD->{message.Method}", retVal);
                                }
                            }  
                            return retVal;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Example: if the caller's token is untouched and 5000 ms pass, only the linked
                // source is cancelled, so the cause becomes a TimeoutException. If the caller
                // cancelled, or the failure was a status error, the original exception is kept.
                Exception requestFailedException = combinedCts.IsCancellationRequested && !token.IsCancellationRequested
                        ? new TimeoutException("TimeoutException") : ex;
                _logger.Information("Request Url: " + message.RequestUri?.ToString());
                // This wrapper's message is the fixed text "Request Failed: ", and each public
                // method wraps it again after logging.
                var requestFailedEx = new LANLADORApiRequestFailedException("Request Failed: ", requestFailedException);
                _logger.Exception("RequestFailed", requestFailedEx);
                throw requestFailedEx;
            }
        }

        /// <summary>
        /// Example: the arguments "CheckConnectivity", "GetAsync" and "OK" log as a UTC millisecond
        /// timestamp, the class name, ".LogHttpCalls&gt;&gt;&gt;" and
        /// "CheckConnectivity|GetAsync|OK". A null argument leaves an empty slot between the bars.
        /// </summary>
        private void LogHttpCalls(params object[] objectsToLog)
        {
            string combinedString = string.Join( "|", objectsToLog.Select( objectToLog =>{ return objectToLog?.ToString();} ).ToArray() );
            _logger.Information("\n");
            _logger.Information( DateTime.UtcNow.ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ) + " " + _className + ".LogHttpCalls" +">>>" + combinedString );
        }

        /// <summary>
        /// Chosen over the params overload whenever the first argument is typed IList. It logs the
        /// header line, then each element's ToString on its own line in a single entry.
        /// </summary>
        private void LogHttpCalls( System.Collections.IList jsonObjects, params object[] dataObjects)
        {
            string combinedString = string.Join("|", dataObjects.Select(objectToLog => { return objectToLog?.ToString(); }).ToArray());
            _logger.Information("\n");
            _logger.Information(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + _className + ".LogHttpCalls" + ">>>" + combinedString + "\n");

            string jResults = string.Empty;

            foreach (var x in jsonObjects)
            {
                // A null element adds an empty line.
                jResults = jResults + x?.ToString() + "\n";
            }

            _logger.Information(jResults);
        }
    }
}

/*
 * Sends JSON, form or bodiless requests to a REST service and turns the responses into typed
 * results. Each public method checks connectivity, builds an HttpRequestMessage through
 * CreateHttpRequestMessage, then passes it to SendRequest. SendRequest applies the timeout,
 * chooses how to read the body from T, and wraps any failure in LANLADORApiRequestFailedException.
 * The public method's catch logs and wraps that exception again. A failure inside SendRequest
 * therefore reaches the caller with another LANLADORApiRequestFailedException as its
 * InnerException, while an offline failure gets only the outer wrap.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Threading;
using Plugin.Connectivity.Abstractions;
using System.IO;
using LANLADOR.AppShell.DAL.Exceptions;
using LANLADOR.AppShell.DAL.DataStorage.Result;
using LANLADOR.AppShell.Services.Interfaces;

namespace LANLADOR.AppShell.DAL.MitetoClient
{
    /// <summary>
    /// Every public call checks connectivity, builds one message with an optional auth header and
    /// sends it through one HttpClient. Any failure is logged with its url and rethrown as
    /// LANLADORApiRequestFailedException.
    /// </summary>
    public class RestClient : IRestClient
    {
        #region Member Variables
        /// <summary>
        /// A single HttpClient serves every request of this instance and has no BaseAddress.
        /// Per-call timeouts rely on cancellation, and HttpClient's own default Timeout of 100
        /// seconds still caps any longer value.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        private readonly IConnectivity _connectivity;
        private readonly ILogger _logger;
        /// <summary>
        /// Reused, with default settings, for every response that is deserialized from a stream.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private const string Auth_Header = "X-User-Auth";
        #endregion

        #region Constructor
        public RestClient(IConnectivity connectivity, ILogger logger)
        {
            _connectivity = connectivity;
            _logger = logger;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the asynchronous.
        /// </summary>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        public async Task<T> GetAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = new CancellationToken(), double timeoutInMilliseconds = 100000)
        {
            try
            {
                // When offline this throws NetworkConnectivityFailedException before any request
                // is built, and the catch below turns it into LANLADORApiRequestFailedException.
                CheckConnectivity("GetAsync");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Get);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
				//log url
				_logger.Information ($"RestClient : GetAsync url: {url}");
				//log exception
                LANLADORApiRequestFailedException exception = new LANLADORApiRequestFailedException(ex.Message, ex);
                // The exception being wrapped here may already be a
                // LANLADORApiRequestFailedException from SendRequest; only its message is copied
                // into the new one.
                _logger.Exception("Request Failed : GetAsync ", exception);
                throw exception;
            }
        }

        /// <summary>
        /// Deletes the asynchronous.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        public async Task<T> DeleteAsync<T>(string url, string authenticationToken, CancellationToken cancellationToken = new CancellationToken(), double timeoutInMilliseconds = 100000)
        {
            try
            {
                // The same flow as GetAsync, except the request is a DELETE with no body.
                CheckConnectivity("DeleteAsync");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Delete);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
				_logger.Information ($"RestClient : DeleteAsync url: {url}");
                LANLADORApiRequestFailedException exception = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : DeleteAsync ", exception);
                throw exception;
            }
        }

        /// <summary>
        /// Deletes  with body asynchronous.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        public async Task<T> DeleteWithBodyAsync<T>(string url, object contentObject, string authenticationToken, CancellationToken cancellationToken = new CancellationToken(), double timeoutInMilliseconds = 100000)
        {
            try
            {
                CheckConnectivity("DeleteWithBodyAsync");
                // The body is serialized with JsonConvert's default settings and sent as UTF-8
                // application/json; a null contentObject is sent as the literal text null.
                var content = new StringContent(JsonConvert.SerializeObject(contentObject), Encoding.UTF8, "application/json");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Delete, content);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
                _logger.Information($"RestClient : DeleteWithBodyAsync url: {url}");
                LANLADORApiRequestFailedException exception = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : DeleteWithBodyAsync ", exception);
                throw exception;
            }
        }

        /// <summary>
        /// Posts the asynchronous.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        public async Task<T> PostAsync<T>(string url,Dictionary<string, string> parameters, string authenticationToken, CancellationToken cancellationToken = new CancellationToken(), double timeoutInMilliseconds = 100000)
        {
            try
            {
                CheckConnectivity("PostAsync");
                // Form-encodes the pairs, so {"a":"1","b":"x y"} is sent as a=1&b=x+y. A null
                // dictionary throws here, and the catch below wraps that exception.
                var content = new FormUrlEncodedContent(parameters);
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Post, content);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
                _logger.Information($"RestClient : PostAsync url: {url}");
                LANLADORApiRequestFailedException exception = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : PostAsync ", exception);
                throw exception;
            }
        }

        /// <summary>
        /// Posts the asynchronous.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">The URL.</param>
        /// <param name="contentObject">The content object.</param>
        /// <param name="authenticationToken">The authentication token.</param>
        /// <returns>Task&lt;T&gt;.</returns>
        public async Task<T> PostAsync<T>(string url, object contentObject, string authenticationToken, CancellationToken cancellationToken = new CancellationToken(), double timeoutInMilliseconds = 100000)
        {
            try
            {
                CheckConnectivity("PostAsync");
                // Overload choice is made at compile time: an argument typed as Dictionary<string,
                // string> binds to the form overload, and any other object is sent as JSON.
                var content = new StringContent(JsonConvert.SerializeObject(contentObject), Encoding.UTF8, "application/json");
                var message = CreateHttpRequestMessage(authenticationToken, url, HttpMethod.Post, content);
                return await SendRequest<T>(message, cancellationToken, timeoutInMilliseconds);
            }
            catch (Exception ex)
            {
                _logger.Information($"RestClient : PostAsync url: {url}");
                LANLADORApiRequestFailedException exception = new LANLADORApiRequestFailedException(ex.Message, ex);
                _logger.Exception("Request Failed : PostAsync ", exception);
                throw exception;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// methodName only labels the exception, producing for example "RestClient : GetAsync".
        /// </summary>
        private void CheckConnectivity(string methodName = "")
        {
            if (!_connectivity.IsConnected)
            {
                throw new NetworkConnectivityFailedException("RestClient : " + methodName);
            }
        }

        /// <summary>
        /// new Uri(url) accepts only an absolute URL, because the client has no base address; a
        /// relative or malformed one throws UriFormatException, which callers receive wrapped.
        /// </summary>
        private HttpRequestMessage CreateHttpRequestMessage(string authToken, string url, HttpMethod methodType, HttpContent content = null)
        {
            // create message
            var message = new HttpRequestMessage
            {
                Content = content,
                Method = methodType,
                RequestUri = new Uri(url)
            };

            // add auth header if value exists
            if (!string.IsNullOrEmpty(authToken))
            {
                // A null or empty token adds no header, so unauthenticated calls can simply pass
                // null.
                message.Headers.Add(Auth_Header, authToken);
            }
            return message;
        }

        private async Task<T> SendRequest<T>(HttpRequestMessage message, CancellationToken token, double timeoutMs)
        {
            // The linked source lets either the caller's token or the timeout below cancel the
            // send.
            var combinedCts = CancellationTokenSource.CreateLinkedTokenSource(new[] { token });
            try
            {
                // timeoutMs is cast to int for CancelAfter, so 100000 schedules cancellation after
                // 100 seconds.
                combinedCts.CancelAfter((int)timeoutMs);
                HttpResponseMessage response = await _client.SendAsync(message, combinedCts.Token);
                // Any non-2xx status throws HttpRequestException here, and the catch below handles
                // it.
                response.EnsureSuccessStatusCode();

                // For string, the raw body is returned without parsing.
                if (typeof(T) == typeof(string))
                {
                    string data = await response.Content.ReadAsStringAsync();
                    return (T)(object)data;
                }

                // For ReplyData, Result is always true, because failed statuses have already
                // thrown above; Message holds the raw body.
                if (typeof(T) == typeof(ReplyData))
                {
                    string responseData = await response.Content.ReadAsStringAsync();
                    return (T)(object)new ReplyData
                    {
                        Result = true,
                        Message = responseData
                    };
                }

                // Any other type is deserialized straight from the response stream rather than
                // from a buffered string.
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                using (StreamReader sr = new StreamReader(stream))
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    return _serializer.Deserialize<T>(reader);
                }
            }
            catch (Exception ex)
            {
                // Tells a timeout from a caller cancellation. If the linked source fired but the
                // caller's token did not, the timer expired, and the cause is reported as
                // TimeoutException. Otherwise the original exception is kept.
                Exception exp = combinedCts.IsCancellationRequested && !token.IsCancellationRequested
                    ? new TimeoutException("TimeoutException")
                    : ex;
                _logger.Information("Request Url: " + message.RequestUri);
                // All failures here share the fixed message "Request Failed: ", and the cause is
                // kept as the inner exception.
                LANLADORApiRequestFailedException exception = new LANLADORApiRequestFailedException("Request Failed: ", exp);
                _logger.Exception("RequestFailed", exception);
                throw exception;
            }
        }
        #endregion
    }
}

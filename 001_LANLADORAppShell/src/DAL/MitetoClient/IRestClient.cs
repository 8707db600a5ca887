/*
 * Typed HTTP client contract: each call takes a URL and an authentication token and resolves to a
 * result of type T, with an optional cancellation token and timeout.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using LANLADOR.AppShell.Kernel.Services.Interfaces;
using FormUrlEncodedContent = System.Net.Http.FormUrlEncodedContent;

namespace LANLADOR.AppShell.DAL.MitetoClient
{
    public interface IRestClient
    {
        /// <summary>
        /// The timeout is in milliseconds and defaults to 100000, which is 100 seconds; every
        /// method in this interface uses the same default.
        /// </summary>
        Task<T> GetAsync<T>(string url, string authenticationToken, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken(), double timeoutInMilliseconds = 100000);

        /// <summary>
        /// Unlike DeleteAsync, this overload sends a content object as the request body.
        /// </summary>
        Task<T> DeleteWithBodyAsync<T>(string url, object contentObject,
            string authenticationToken, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken(), double timeoutInMilliseconds = 100000);

        Task<T> DeleteAsync<T>(string url, string authenticationToken, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken(), double timeoutInMilliseconds = 100000);

        /// <summary>
        /// This PostAsync overload takes name and value string pairs, while the next one takes an
        /// arbitrary content object.
        /// </summary>
        Task<T> PostAsync<T>(string url,
            Dictionary<string, string> parameters,
            string authenticationToken, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken(), double timeoutInMilliseconds = 100000);

        Task<T> PostAsync<T>(string url, object contentObject,
            string authenticationToken, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken(), double timeoutInMilliseconds = 100000);
    }
}

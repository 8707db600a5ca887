/*
 * Declares the typed HTTP verbs that RestClient implements. Each returns a Task of T built from
 * the reply and takes a URL, an auth token, an optional cancellation token and a timeout in
 * milliseconds. The timeout defaults to 100000, which is 100 seconds.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Gemini.Client
{
	public interface IRestClient
	{
		Task<T> GetAsync<T>(
			string url,
			string authenticationToken,
			CancellationToken cancellationToken = new CancellationToken(),
			double timeoutInMilliseconds = 100000);

		Task<T> DeleteWithBodyAsync<T>(
			string url,
			object contentObject,
			string authenticationToken,
			CancellationToken cancellationToken = new CancellationToken(),
			double timeoutInMilliseconds = 100000);

		Task<T> DeleteAsync<T>(
			string url,
			string authenticationToken,
			CancellationToken cancellationToken = new CancellationToken(),
			double timeoutInMilliseconds = 100000);

		/// <summary>
		/// When the second argument is null and a token string comes third, this Dictionary
		/// overload is chosen over the object one, because Dictionary is the more specific type.
		/// </summary>
		Task<T> PostAsync<T>(
			string url,
			Dictionary<string, string> parameters,
			string authenticationToken,
			CancellationToken cancellationToken = new CancellationToken(),
			double timeoutInMilliseconds = 100000);

		Task<T> PostAsync<T>(
			string url,
			object contentObject,
			string authenticationToken,
			CancellationToken cancellationToken = new CancellationToken(),
			double timeoutInMilliseconds = 100000);

		Task<T> PostAsync<T>(
			string url,
			string authenticationToken,
			CancellationToken cancellationToken = new CancellationToken(),
			double timeoutInMilliseconds = 100000);
	}
}

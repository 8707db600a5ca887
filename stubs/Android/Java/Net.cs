// Stands in for Mono.Android's Java.Net: URL and HttpURLConnection over System.Net.Http.
using System;
using System.Net.Http;

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private readonly Uri _uri;

        public URL(string spec)
        {
            if (!Uri.TryCreate(spec, UriKind.Absolute, out _uri))
                throw new MalformedURLException("no protocol: " + spec);
        }

        public URLConnection OpenConnection()
        {
            return new HttpURLConnection(_uri);
        }

        public override string ToString()
        {
            return _uri.ToString();
        }
    }

    public abstract class URLConnection : Java.Lang.Object
    {
        public abstract void Connect();
    }

    /// <summary>Connect sends a GET and reads the status and headers; InputStream reads the body.</summary>
    public class HttpURLConnection : URLConnection
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly Uri _uri;
        private HttpResponseMessage _response;
        private System.IO.Stream _body;

        internal HttpURLConnection(Uri uri)
        {
            _uri = uri;
        }

        public override void Connect()
        {
            try
            {
                // Only HttpRequestException becomes IOException. An HttpClient timeout arrives as
                // TaskCanceledException, whereas Java's timeouts raise SocketTimeoutException,
                // which is an IOException.
                _response = s_client.GetAsync(_uri, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
            }
            catch (HttpRequestException e)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
        }

        public HttpStatus ResponseCode
        {
            get { if (_response == null) Connect(); return (HttpStatus)(int)_response.StatusCode; }
        }

        public int ContentLength
        {
            get { if (_response == null) Connect(); return (int)(_response.Content.Headers.ContentLength ?? -1); }
        }

        public System.IO.Stream InputStream
        {
            get
            {
                if (_response == null)
                    Connect();
                if ((int)_response.StatusCode >= 400)
                    throw new Java.IO.FileNotFoundException(_uri.ToString());
                if (_body == null)
                    _body = new Android.Runtime.InputStreamInvoker(_response.Content.ReadAsStreamAsync().GetAwaiter().GetResult());
                return _body;
            }
        }

        public void Disconnect()
        {
            _response?.Dispose();
        }
    }

    public enum HttpStatus
    {
        Ok = 200,
        NotFound = 404,
    }

    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message)
        {
        }
    }
}

// Stand-in for the Miteto/Galaxy cloud service's HTTP API, as called by the AppShell's RestClient
// (001 DAL/MitetoClient) and Gemini's GalaxyClient (011 Client/): sign-in with a token checked
// through the X-User-Auth header, organizations, password reset, push-device registration,
// software versions (the package files listed served from a folder), configuration, and projects, test setups and limits per organization
// (fetched since a time in ms since 1970 UTC, pushed, archived). Serves 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace MitetoServer
{
    public sealed class Server : IDisposable
    {
        private const string AuthHeader = "X-User-Auth";
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; }
        public string BaseUrl => $"http://127.0.0.1:{Port}";
        public Store Store { get; }
        /// <summary>The folder whose files GET software/&lt;file&gt; serves; a listed package's relative url names one.</summary>
        public string SoftwareFolder { get; }
        /// <summary>Receives one line per request when set.</summary>
        public Action<string> Log { get; set; }

        private Server(int port, Store store, string softwareFolder)
        {
            Port = port;
            Store = store;
            SoftwareFolder = softwareFolder;
            _listener.Prefixes.Add(BaseUrl + "/");
        }

        /// <summary>Starts serving on 127.0.0.1:<paramref name="port"/> (0 picks a free port) with the users file given; each organization starts with the limits file's limits.</summary>
        public static Server Start(int port, string usersFile, Action<string> log = null, string softwareFolder = null, string limitsFile = null)
        {
            var server = new Server(port == 0 ? FreePort() : port, new Store(usersFile, limitsFile), softwareFolder) { Log = log };
            server._listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                reply = Route(request);
            }
            catch (Exception ex) when (ex is System.Text.Json.JsonException || ex is InvalidOperationException || ex is FormatException)
            {
                reply = Error(400, "bad request: " + ex.Message);
            }
            catch (Exception ex)
            {
                reply = Error(500, ex.Message);
            }
            Log?.Invoke($"{request.HttpMethod} {request.Url.PathAndQuery} -> {reply.Status}");
            try
            {
                var bytes = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                if (reply.Status == 206)
                    context.Response.Headers["Content-Range"] = $"bytes {reply.From}-{reply.From + bytes.Length - 1}/{reply.From + bytes.Length}";
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { /* the client went away */ }
        }

        private Reply Route(HttpListenerRequest request)
        {
            var method = request.HttpMethod;
            var path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var route = string.Join("/", path);

            // Calls that need no sign-in.
            if (method == "POST" && route == "api/v2/authenticate")
            {
                var form = ReadForm(request);
                form.TryGetValue("email", out var email);
                form.TryGetValue("password", out var password);
                var token = Store.Authenticate(email, password);
                return token == null ? Error(401, "unknown user or wrong password") : new Reply(200, token, "text/plain");
            }
            if (method == "POST" && path.Length == 5 && route.StartsWith("api/common/v1/forgotpassword/")
                || method == "POST" && path.Length == 2 && path[0] == "sendResetEmail")
            {
                return Store.RequestPasswordReset(path[path.Length - 1]) ? Json(new JsonObject { ["email"] = path[path.Length - 1] }) : Error(404, "unknown user");
            }
            if (method == "GET" && (route == "api/v2/software" || route == "api/common/v1/software"))
                return Json(WithFileUrls(Store.Software()));
            if (method == "GET" && path.Length == 2 && path[0] == "software")
                return SoftwareFile(path[1], request.Headers["Range"]);
            if (method == "GET" && route == "api/v2/config")
                return Json(Store.Config());

            var user = Store.UserForToken(request.Headers[AuthHeader]);
            if (user == null)
                return IsKnownRoute(path) ? Error(401, "missing or unknown " + AuthHeader) : Error(404, "no such endpoint");

            if (route == "api/common/v2/registerDevice" && (method == "POST" || method == "DELETE"))
            {
                var device = ReadObject(request);
                var key = $"{device["tool"]}/{device["platform"]}/{device["provider"]}/{device["deviceId"]}";
                Store.RegisterDevice(user, key, method == "POST");
                return Json(device);
            }
            if (path.Length == 4 && route.StartsWith("api/v2/registerDevice/") && (method == "GET" || method == "DELETE"))
            {
                Store.RegisterDevice(user, path[3], method == "GET");
                return Json(new JsonObject { ["deviceId"] = path[3] });
            }
            if (method == "GET" && route == "api/v2/organizations")
                return Json(Store.OrganizationsOf(user));

            if (path.Length < 5 || route.StartsWith("api/v2/organizations/") == false)
                return Error(404, "no such endpoint");
            var org = Store.OrganizationOf(user, path[3]);
            if (org == null)
                return Error(403, "not a member of organization " + path[3]);
            var kind = path[4];
            var id = path.Length == 6 ? path[5] : null;
            if (path.Length > 6 || (kind != "projects" && kind != "testSetups" && kind != "limits"))
                return Error(404, "no such endpoint");

            if (kind == "projects")
            {
                if (id == null && method == "GET") return Json(Store.ProjectSummaries(org));
                if (id != null && method == "GET")
                {
                    var project = Store.GetProject(org, id, Since(request));
                    return project == null ? Error(404, "no such project") : Json(project);
                }
                if (id != null && method == "POST")
                {
                    Store.PutProject(org, id, ReadObject(request));
                    return Json(new JsonObject { ["uuid"] = id });
                }
                if (id != null && method == "DELETE")
                    return Store.ArchiveProject(org, id) ? Json(new JsonObject { ["uuid"] = id }) : Error(404, "no such project");
                return Error(405, "method not allowed");
            }

            if (id == null && method == "GET") return Json(Store.ListSince(org, kind, Since(request)));
            if (id == null && method == "POST") return Json(Store.Put(org, kind, ReadObject(request)));
            if (id != null && method == "DELETE")
                return Store.Archive(org, kind, id) ? Json(new JsonObject { ["id"] = id }) : Error(404, "no such item");
            return Error(405, "method not allowed");
        }

        /// <summary>A listed package whose url is relative names a file of the software folder: its url is made whole.</summary>
        private JsonArray WithFileUrls(JsonArray software)
        {
            foreach (var package in software.OfType<JsonObject>())
            {
                var url = (string)package["url"];
                if (!string.IsNullOrEmpty(url) && !Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    package["url"] = BaseUrl + "/" + url.TrimStart('/');
            }
            return software;
        }

        /// <summary>A package file of the software folder, from the byte a "bytes=N-" range asks for (a download resumed).</summary>
        private Reply SoftwareFile(string name, string range)
        {
            var file = SoftwareFolder == null || name != Path.GetFileName(name) ? null : Path.Combine(SoftwareFolder, name);
            if (file == null || !File.Exists(file))
                return Error(404, "no such package file");
            var bytes = File.ReadAllBytes(file);
            var from = range != null && range.StartsWith("bytes=") && range.EndsWith("-") ? long.Parse(range.Substring(6, range.Length - 7)) : 0;
            return from == 0 ? new Reply(200, bytes, 0) : new Reply(206, bytes.Skip((int)from).ToArray(), from);
        }

        private static bool IsKnownRoute(string[] path)
        {
            var route = string.Join("/", path);
            return route == "api/common/v2/registerDevice" || route.StartsWith("api/v2/registerDevice/")
                || route == "api/v2/organizations" || route.StartsWith("api/v2/organizations/");
        }

        private static long Since(HttpListenerRequest request)
        {
            var since = request.QueryString["since"];
            return string.IsNullOrEmpty(since) ? 0 : long.Parse(since, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static JsonObject ReadObject(HttpListenerRequest request)
        {
            return JsonNode.Parse(ReadBody(request)) as JsonObject ?? throw new FormatException("a JSON object is expected");
        }

        private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in ReadBody(request).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=', 2);
                form[WebUtility.UrlDecode(parts[0])] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "";
            }
            return form;
        }

        private static Reply Json(JsonNode node) => new Reply(200, node.ToJsonString(), "application/json");

        private static Reply Error(int status, string message) =>
            new Reply(status, new JsonObject { ["error"] = message }.ToJsonString(), "application/json");

        private readonly struct Reply
        {
            public readonly int Status;
            public readonly string Body;
            public readonly string ContentType;
            public readonly byte[] Bytes;
            public readonly long From;

            public Reply(int status, string body, string contentType)
            {
                Status = status;
                Body = body;
                ContentType = contentType;
                Bytes = null;
                From = 0;
            }

            public Reply(int status, byte[] bytes, long from)
            {
                Status = status;
                Body = null;
                ContentType = "application/octet-stream";
                Bytes = bytes;
                From = from;
            }
        }
    }
}

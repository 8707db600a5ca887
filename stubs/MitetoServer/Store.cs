// Stand-in for the Miteto/Galaxy cloud service's data: the accounts and organizations read from
// the users file (each organization starting with the standard limits of the limits file), sign-in
// tokens, and everything the clients push (projects with their fiber groups, results and references,
// test setups, limits), kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace MitetoServer
{
    public class Store
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, User> _tokens = new Dictionary<string, User>();
        private readonly Dictionary<string, Organization> _organizations = new Dictionary<string, Organization>();
        private readonly JsonArray _software;
        private readonly JsonObject _config;
        private long _lastStamp;

        /// <summary>E-mail addresses a password reset was requested for, in order.</summary>
        public List<string> ResetRequests { get; } = new List<string>();

        public Store(string usersFile, string limitsFile = null)
        {
            var root = JsonNode.Parse(File.ReadAllText(usersFile)).AsObject();
            var standardLimits = limitsFile == null ? new JsonArray() : JsonNode.Parse(File.ReadAllText(limitsFile)).AsArray();
            foreach (var u in root["users"]?.AsArray() ?? new JsonArray())
            {
                var user = new User { Email = (string)u["email"], Password = (string)u["password"] };
                foreach (var o in u["organizations"]?.AsArray() ?? new JsonArray())
                {
                    var id = (string)o["id"];
                    if (!_organizations.TryGetValue(id, out var org))
                    {
                        _organizations[id] = org = new Organization { Id = id, Name = (string)o["name"] };
                        foreach (var limit in standardLimits)
                            Put(org, "limits", limit.DeepClone().AsObject());
                    }
                    user.Organizations.Add(org);
                }
                _users[user.Email] = user;
            }
            _software = root["software"]?.DeepClone().AsArray() ?? new JsonArray();
            _config = root["config"]?.DeepClone().AsObject()
                      ?? new JsonObject { ["configuration"] = new JsonObject { ["version"] = "0", ["guardband"] = new JsonArray() } };
        }

        /// <summary>Milliseconds since 1970 UTC, strictly increasing from call to call.</summary>
        public long Stamp()
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            _lastStamp = now > _lastStamp ? now : _lastStamp + 1;
            return _lastStamp;
        }

        public string Authenticate(string email, string password)
        {
            lock (_lock)
            {
                if (email == null || !_users.TryGetValue(email, out var user) || user.Password != password)
                    return null;
                var token = Guid.NewGuid().ToString("N");
                _tokens[token] = user;
                return token;
            }
        }

        public User UserForToken(string token)
        {
            lock (_lock)
                return token != null && _tokens.TryGetValue(token, out var user) ? user : null;
        }

        public bool RequestPasswordReset(string email)
        {
            lock (_lock)
            {
                if (email == null || !_users.ContainsKey(email)) return false;
                ResetRequests.Add(email);
                return true;
            }
        }

        public void RegisterDevice(User user, string deviceKey, bool register)
        {
            lock (_lock)
            {
                if (register) user.Devices.Add(deviceKey);
                else user.Devices.Remove(deviceKey);
            }
        }

        /// <summary>The organization with this id if the user belongs to it, else null.</summary>
        public Organization OrganizationOf(User user, string id)
        {
            lock (_lock)
                return user.Organizations.FirstOrDefault(o => o.Id == id);
        }

        public JsonArray Software() { lock (_lock) return _software.DeepClone().AsArray(); }

        public JsonObject Config() { lock (_lock) return _config.DeepClone().AsObject(); }

        public JsonArray OrganizationsOf(User user)
        {
            lock (_lock)
                return new JsonArray(user.Organizations.Select(o => (JsonNode)new JsonObject
                {
                    ["id"] = o.Id, ["name"] = o.Name, ["href"] = $"/api/v2/organizations/{o.Id}/"
                }).ToArray());
        }

        /// <summary>Test setups or limits changed at or after <paramref name="since"/>.</summary>
        public JsonArray ListSince(Organization org, string kind, long since)
        {
            lock (_lock)
                return new JsonArray(Items(org, kind).Values.Where(e => e.Modified >= since)
                    .Select(e => e.Body.DeepClone()).ToArray());
        }

        /// <summary>Adds or replaces a test setup or limit; one without an id is given a new one.</summary>
        public JsonObject Put(Organization org, string kind, JsonObject body)
        {
            var idName = kind == "limits" ? "id" : "uuid";
            lock (_lock)
            {
                var id = (string)body[idName];
                if (string.IsNullOrEmpty(id)) body[idName] = id = Guid.NewGuid().ToString();
                Items(org, kind)[id] = new Entry { Body = body, Modified = Stamp() };
                return body.DeepClone().AsObject();
            }
        }

        /// <summary>Marks a test setup or limit archived; false when the organization has no such item.</summary>
        public bool Archive(Organization org, string kind, string id)
        {
            lock (_lock)
            {
                if (!Items(org, kind).TryGetValue(id, out var entry)) return false;
                entry.Body["archived"] = true;
                entry.Modified = Stamp();
                return true;
            }
        }

        public JsonArray ProjectSummaries(Organization org)
        {
            lock (_lock)
                return new JsonArray(org.Projects.Values.Where(p => !p.Archived).Select(p => (JsonNode)new JsonObject
                {
                    ["uuid"] = p.Uuid, ["href"] = $"/api/v2/organizations/{org.Id}/projects/{p.Uuid}/", ["name"] = p.Name
                }).ToArray());
        }

        /// <summary>The project with the fiber groups, results and references changed at or after <paramref name="since"/>; null if unknown or archived.</summary>
        public JsonObject GetProject(Organization org, string uuid, long since)
        {
            lock (_lock)
            {
                if (!org.Projects.TryGetValue(uuid, out var p) || p.Archived) return null;
                JsonArray Changed(Dictionary<string, Entry> items) =>
                    new JsonArray(items.Values.Where(e => e.Modified >= since).Select(e => e.Body.DeepClone()).ToArray());
                return new JsonObject
                {
                    ["uuid"] = p.Uuid, ["name"] = p.Name, ["lastUpdated"] = p.LastUpdated,
                    ["fiberGroups"] = Changed(p.FiberGroups), ["results"] = Changed(p.Results), ["referenceResults"] = Changed(p.References)
                };
            }
        }

        /// <summary>Merges a pushed project: its name, and its fiber groups (by uuid), results and references (by fiber group and fiber).</summary>
        public void PutProject(Organization org, string uuid, JsonObject body)
        {
            lock (_lock)
            {
                var stamp = Stamp();
                if (!org.Projects.TryGetValue(uuid, out var p))
                    org.Projects[uuid] = p = new Project { Uuid = uuid };
                p.Archived = false;
                p.Name = (string)body["name"] ?? p.Name;
                p.LastUpdated = stamp;
                Merge(p.FiberGroups, body["fiberGroups"], n => (string)n["uuid"], stamp);
                Merge(p.Results, body["results"], n => (string)n["fiberGroupUuid"] + "/" + (string)n["fiberId"], stamp);
                Merge(p.References, body["referenceResults"], n => (string)n["fiberGroupUuid"] + "/" + (string)n["fiberId"], stamp);
            }
        }

        public bool ArchiveProject(Organization org, string uuid)
        {
            lock (_lock)
            {
                if (!org.Projects.TryGetValue(uuid, out var p)) return false;
                p.Archived = true;
                p.LastUpdated = Stamp();
                return true;
            }
        }

        private static void Merge(Dictionary<string, Entry> items, JsonNode list, Func<JsonNode, string> key, long stamp)
        {
            foreach (var n in list?.AsArray() ?? new JsonArray())
                if (n is JsonObject o)
                    items[key(o) ?? Guid.NewGuid().ToString()] = new Entry { Body = o.DeepClone().AsObject(), Modified = stamp };
        }

        private static Dictionary<string, Entry> Items(Organization org, string kind) =>
            kind == "limits" ? org.Limits : org.TestSetups;

        public class User
        {
            public string Email;
            public string Password;
            public List<Organization> Organizations = new List<Organization>();
            public HashSet<string> Devices = new HashSet<string>();
        }

        public class Organization
        {
            public string Id;
            public string Name;
            public Dictionary<string, Entry> Limits = new Dictionary<string, Entry>();
            public Dictionary<string, Entry> TestSetups = new Dictionary<string, Entry>();
            public Dictionary<string, Project> Projects = new Dictionary<string, Project>();
        }

        public class Project
        {
            public string Uuid;
            public string Name;
            public long LastUpdated;
            public bool Archived;
            public Dictionary<string, Entry> FiberGroups = new Dictionary<string, Entry>();
            public Dictionary<string, Entry> Results = new Dictionary<string, Entry>();
            public Dictionary<string, Entry> References = new Dictionary<string, Entry>();
        }

        public class Entry
        {
            public JsonObject Body;
            public long Modified;
        }
    }
}

// Stands in for the Remote Desktop Manager Server (RDMS), the server that the program's RDMS data source is a client
// of (stubs/Daldevel.Server/RDMSWebClient.cs). It listens on 127.0.0.1 at the port given and answers the routes that
// the program sends for sign-in (one administrator account, named on the command line), entries, vaults (its default
// one, "Default", first), data source settings (legacy security on until others are saved), users, roles and security
// groups, and the connection log lines that the program writes (a session's opening, its end, the lines of an entry),
// and, for credential entries of kind DPS, the credential tree of a vault and the user name, domain and password of one
// entry, with the client's result envelope (Result, ErrorMessage, Data); it keeps what it is sent in a JSON file and
// answers only with that and the administrator. Any other route is answered with the error "not supported by this
// stand-in".
//   mono RDMSServer.exe PORT STORE.json ADMIN-NAME ADMIN-PASSWORD
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RDMSServer
{
    public static class Program
    {
        // SaveResult of the client's envelope.
        private const int Success = 1, AccessDenied = 2, UnauthorizedAccess = 3, NotFound = 6, NotImplemented = 7;

        // The names the client gives its entry types Credential (4) and Group (3), and the folder type of a credential tree.
        private static readonly string[] CredentialTypes = { "Credential", "CredentialEntry", "CredentialResolver", "EmbeddedCredentialEntry", "MetaCredentials", "4" };
        private static readonly string[] FolderTypes = { "Group", "ConnectionGroup", "3" };
        private const string FolderType = "GroupCredentialResolver";

        private static readonly HashSet<string> Sessions = new HashSet<string>();
        private static string storePath, adminName, adminPassword;
        private static JObject store;

        public static int Main(string[] args)
        {
            if (args.Length != 4 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: mono RDMSServer.exe PORT STORE.json ADMIN-NAME ADMIN-PASSWORD");
                return 2;
            }

            storePath = args[1];
            adminName = args[2];
            adminPassword = args[3];
            store = File.Exists(storePath) ? JObject.Parse(File.ReadAllText(storePath)) : new JObject();
            if (store["AdministratorID"] == null)
            {
                store["AdministratorID"] = Guid.NewGuid();
                Save();
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Remote Desktop Manager Server stand-in: http://127.0.0.1:" + port + " (store: " + storePath + ")");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(context);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                    context.Response.Abort();
                }
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath;
            string route = request.HttpMethod + " " + (path.StartsWith("/api/") ? path.Substring(5) : path).Trim('/');
            Console.WriteLine(route + request.Url.Query);

            JObject answer;
            int status = 200;
            lock (store)
            {
                if (route != "GET server/information" && route != "POST login/partial" && !Sessions.Contains(request.Headers["X-RDMS-Session"] ?? string.Empty))
                {
                    answer = Envelope(UnauthorizedAccess, "The session is not valid; sign in again.");
                    status = 401;
                }
                else
                {
                    JToken data = string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body);
                    answer = Answer(route.Split(' ')[0], route.Split(' ')[1].Split('/'), request.QueryString, data, request.Headers["X-RDMS-Session"]);
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JObject Answer(string method, string[] r, System.Collections.Specialized.NameValueCollection query, JToken body, string session)
        {
            string route = method + " " + string.Join("/", r.Select((part, i) => i > 0 && Guid.TryParse(part, out _) ? "{id}" : part));
            string id = r.FirstOrDefault(part => Guid.TryParse(part, out _));
            switch (route)
            {
                case "GET server/information":
                    return Data(new JObject());
                case "POST login/partial":
                    return LogIn(body);
                case "POST logout":
                    Sessions.Remove(session);
                    return Data(null);
                case "POST session/keepalive":
                    return Data(null);
                case "GET session/validate":
                    return Data(true);

                case "POST connections/data":
                    string vault = (string)body?["RepositoryID"] ?? string.Empty;
                    return Data(new JObject
                    {
                        ["Data"] = Settings(),
                        ["Connections"] = new JArray(EntriesOf(vault)),
                    });
                case "POST connections":
                    JObject saved = Put("Entries", body, "ID");
                    saved["ID"] = body?["ID"];
                    return saved;
                case "POST connections/batch":
                    body.ToList().ForEach(entry => Put("Entries", entry, "ID"));
                    return Data(null);
                case "DELETE connections/{id}":
                    return Remove("Entries", id);
                case "GET repositories/{id}/credentials/tree":
                    return CredentialTree(id);
                case "GET connections/{id}/credentials":
                    return CredentialDetails(id);

                case "GET datasource/settings":
                    return Data(Settings());
                case "POST datasource/settings":
                    store["DataSourceSettings"] = body["Data"];
                    Save();
                    return Data(null);

                case "GET repositories":
                    return Data(new JArray(new[] { DefaultVault() }.Concat(Table("Vaults").Properties().Select(p => p.Value))));
                case "GET repositories/{id}":
                    return Data(Guid.Parse(id) == Guid.Empty ? DefaultVault() : Table("Vaults")[id.ToLowerInvariant()]);
                case "POST repositories":
                    return Put("Vaults", body, "ID");

                case "GET users":
                    return Data(new JArray(new[] { Administrator() }.Concat(Table("Users").Properties().Where(p => p.Name != (string)store["AdministratorID"]).Select(p => p.Value))));
                case "POST users":
                    return Put("Users", body, "UserSecurity.ID");
                case "GET groups":
                    return Data(new JArray(query["userId"] == null ? Table("Groups").Properties().Select(p => p.Value) : GroupsOf(query["userId"])));
                case "POST groups":
                    return Put("Groups", body, "ID");
                case "DELETE groups/{id}":
                    return Remove("Groups", id);
                case "GET roles":
                    return Data(new JArray(Table("Roles").Properties().Select(p => p.Value)));
                case "POST roles":
                    return Put("Roles", body, "UserSecurity.ID");

                case "POST logs":
                    return Put("Logs", body, "ID");
                case "PUT logs/{id}/end":
                    return EndLog(id, body);
                case "POST logs/search":
                    return Data(new JArray(Table("Logs").Properties().Select(p => p.Value).Where(l => InFilter(l, body))
                        .OrderByDescending(l => (DateTime?)l["StartDateTimeUTC"])));
            }

            return Envelope(NotImplemented, "not supported by this stand-in");
        }

        private static JObject LogIn(JToken body)
        {
            if ((string)body?["UserName"] != adminName || (string)body?["Parameters"]?["Password"] != adminPassword)
            {
                JObject refused = Envelope(AccessDenied, "Wrong user name or password.");
                refused["Data"] = new JObject { ["Result"] = 0, ["Message"] = "Wrong user name or password." };
                return refused;
            }

            string session = Guid.NewGuid().ToString();
            Sessions.Add(session);
            return Data(new JObject { ["Result"] = 1, ["SessionKey"] = session, ["UserEntity"] = Administrator() });
        }

        /// <summary>The administrator as last saved (groups, profile...), with the name of the command line and its rights.</summary>
        private static JObject Administrator()
        {
            JToken id = store["AdministratorID"];
            var user = (JObject)(Table("Users")[(string)id]?.DeepClone() ?? new JObject { ["UserAccount"] = new JObject { ["ID"] = id } });
            user["UserSecurity"] = user["UserSecurity"] ?? new JObject();
            user["UserSecurity"]["ID"] = id;
            user["UserSecurity"]["Name"] = adminName;
            user["UserSecurity"]["IsAdministrator"] = true;
            user["UserSecurity"]["IsEnabled"] = true;
            return user;
        }

        /// <summary>The server's default vault, which every server has and whose entries are those saved with no vault.</summary>
        private static JObject DefaultVault() => new JObject { ["ID"] = Guid.Empty, ["Name"] = "Default" };

        /// <summary>The data source settings as last saved; until then, settings that only turn the legacy security on.</summary>
        private static JToken Settings() =>
            store["DataSourceSettings"] ?? "<?xml version=\"1.0\"?><DataSourceSettings><UseLegacySecurity>true</UseLegacySecurity></DataSourceSettings>";

        /// <summary>The security groups that a user was saved with.</summary>
        private static IEnumerable<JToken> GroupsOf(string userId) =>
            ((userId == (string)store["AdministratorID"] ? Administrator() : Table("Users")[userId])?["Groups"] ?? new JArray()).Select(g => Table("Groups")[((string)g).ToLowerInvariant()]).Where(g => g != null);

        /// <summary>Sets the end of a session's log line (its end dates, close prompt and active time as sent).</summary>
        private static JObject EndLog(string id, JToken body)
        {
            var line = (JObject)Table("Logs")[id.ToLowerInvariant()];
            if (line == null)
            {
                return Envelope(NotFound, "No such log line.");
            }

            foreach (string name in new[] { "EndDateTime", "EndDateTimeUTC", "ClosePrompt", "ActiveTime" }.Where(name => body?[name] != null))
            {
                line[name] = body[name];
            }

            Save();
            return Data(null);
        }

        /// <summary>Whether a log line is one of the entry, user and time frame (UTC start) of a LogFilterEntity.</summary>
        private static bool InFilter(JToken line, JToken filter) =>
            (filter?["ConnectionID"] == null || string.Equals((string)line["ConnectionID"], (string)filter["ConnectionID"], StringComparison.OrdinalIgnoreCase)) &&
            (filter?["Username"] == null || (string)line["Username"] == (string)filter["Username"]) &&
            (filter?["FromDate"] == null || (DateTime?)line["StartDateTimeUTC"] >= (DateTime)filter["FromDate"]) &&
            (filter?["ToDate"] == null || (DateTime?)line["StartDateTimeUTC"] <= (DateTime)filter["ToDate"]);

        /// <summary>
        /// The credential entries of a vault in their folders (a folder node has the id and name of the folder entry
        /// saved with that path, or only the path's name when none was), under a node of the vault.
        /// </summary>
        private static JObject CredentialTree(string vault)
        {
            JToken saved = Guid.Parse(vault) == Guid.Empty ? DefaultVault() : Table("Vaults")[vault.ToLowerInvariant()];
            if (saved == null)
            {
                return Envelope(NotFound, "No such vault.");
            }

            JToken[] entries = EntriesOf(vault).ToArray();
            JObject root = Node(vault, (string)saved?["Name"], FolderType);
            foreach (JToken entry in entries.Where(e => CredentialTypes.Contains((string)e["ConnectionType"])).OrderBy(e => (string)e["Name"]))
            {
                JObject parent = root;
                string path = null;
                foreach (string name in ((string)entry["GroupName"] ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path = path == null ? name : path + "\\" + name;
                    JObject folder = ((JArray)parent["Children"]).OfType<JObject>().FirstOrDefault(n => (string)n["ConnectionType"] == FolderType && (string)n["Name"] == name);
                    if (folder == null)
                    {
                        JToken folderEntry = entries.FirstOrDefault(e => FolderTypes.Contains((string)e["ConnectionType"]) && (string)e["GroupName"] == path);
                        folder = Node((string)folderEntry?["ID"] ?? Guid.Empty.ToString(), name, FolderType);
                        ((JArray)parent["Children"]).Add(folder);
                    }

                    parent = folder;
                }

                ((JArray)parent["Children"]).Add(Node((string)entry["ID"], (string)entry["Name"], (string)entry["ConnectionType"]));
            }

            return Data(root);
        }

        private static JObject Node(string id, string name, string type) =>
            new JObject { ["Id"] = id, ["Name"] = name ?? string.Empty, ["ConnectionType"] = type, ["Children"] = new JArray() };

        /// <summary>The user name, domain and password of a credential entry, read from the entry as it was saved (plain XML).</summary>
        private static JObject CredentialDetails(string id)
        {
            JToken entry = Table("Entries")[id.ToLowerInvariant()];
            if (entry == null || !CredentialTypes.Contains((string)entry["ConnectionType"]))
            {
                return Envelope(NotFound, "No such credential entry.");
            }

            string data = (string)entry["Data"] ?? string.Empty;
            if (!data.TrimStart().StartsWith("<"))
            {
                return Envelope(AccessDenied, "The entry was saved encrypted; this stand-in cannot read it.");
            }

            XElement credentials = XDocument.Parse(data).Root?.Element("Credentials");
            var details = new XElement("CredentialEntryDetails",
                new XElement("Domain", (string)credentials?.Element("Domain") ?? string.Empty),
                new XElement("Name", (string)entry["Name"] ?? string.Empty),
                new XElement("Password", (string)credentials?.Element("Password") ?? string.Empty),
                new XElement("UserName", (string)credentials?.Element("UserName") ?? string.Empty));
            return Data(Encoding.UTF8.GetBytes(details.ToString()));
        }

        private static IEnumerable<JToken> EntriesOf(string vault) =>
            Table("Entries").Properties().Select(p => p.Value).Where(e => SameVault((string)e["RepositoryID"], vault));

        private static bool SameVault(string a, string b) =>
            string.Equals(string.IsNullOrEmpty(a) ? Guid.Empty.ToString() : a, string.IsNullOrEmpty(b) ? Guid.Empty.ToString() : b, StringComparison.OrdinalIgnoreCase);

        private static JObject Table(string name) => (JObject)(store[name] ?? (store[name] = new JObject()));

        private static JObject Put(string table, JToken item, string idPath)
        {
            string id = (string)item?.SelectToken(idPath);
            if (!Guid.TryParse(id, out Guid guid) || guid == Guid.Empty)
            {
                return Envelope(AccessDenied, "The item has no ID (" + idPath + ").");
            }

            Table(table)[id.ToLowerInvariant()] = item;
            Save();
            return Data(null);
        }

        private static JObject Remove(string table, string id)
        {
            if (id == null || !Table(table).Remove(id.ToLowerInvariant()))
            {
                return Envelope(NotFound, "No such item.");
            }

            Save();
            return Data(null);
        }

        private static JObject Data(JToken data) => new JObject { ["Result"] = Success, ["Data"] = data };

        private static JObject Envelope(int result, string error) => new JObject { ["Result"] = result, ["ErrorMessage"] = error };

        private static void Save() => File.WriteAllText(storePath, store.ToString());
    }
}

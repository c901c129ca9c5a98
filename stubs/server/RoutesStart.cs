// The labs API routes of 001's start path (NorveVikLinks.NexusApiUrl + /auth, /account, /inventory, /subjects, /remote-settings,
// /files (but /files/create), /kvstore, /assignments, /lesson-plans, /groups, /assets, /metrics, /debug), answered from what is sent and
// from the data folder's labs/ folder. Sign-in accepts the account it is given (any email and password); an account has no
// purchases (unpaid) and no organisation unless a test's own call grants one or puts it in one; a test may also ask an account
// for a two-factor code or end its sessions, and read the bug reports and the lab reports (/metrics/goals, kept per account)
// sent. The blob files (brabemex/..., media/...) are the data folder's static files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Web;

namespace ProgramServer
{
    public static class RoutesStart
    {
        const string Api = "(?:/api/v1)?/";
        const string Paths = "(auth|account|inventory|subjects|remote-settings|files(?!/create)|kvstore|assignments|lesson-plans|groups|assets|lessons|metrics|debug)(/.*)?";

        public static readonly Route Get = new Route("GET", Api + Paths, (req, m) => Answer(req, m));
        public static readonly Route Post = new Route("POST", Api + Paths, (req, m) => Answer(req, m));
        public static readonly Route Put = new Route("PUT", Api + Paths, (req, m) => Answer(req, m));
        public static readonly Route Delete = new Route("DELETE", Api + Paths, (req, m) => Answer(req, m));

        sealed class Account
        {
            public string Id, Email, Name, TwoFactorCode, GroupId = "", GroupName = "";
            public readonly List<(string productId, string expires)> Purchases = new List<(string, string)>();
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public readonly HashSet<string> Marked = new HashSet<string>();
            public readonly List<string> Goals = new List<string>();
        }

        static readonly object gate = new object();
        static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        static readonly List<System.Collections.Specialized.NameValueCollection> reports = new List<System.Collections.Specialized.NameValueCollection>();

        // ---- a test's own calls ----

        /// <summary>Gives the account a purchase of the product (expiring at <paramref name="expires"/>, if given).</summary>
        public static void Grant(string email, string productId, string expires = null)
        {
            lock (gate) AccountOf(email).Purchases.Add((productId, expires ?? ""));
        }

        /// <summary>Puts the account in the organisation; account/info then answers it as the account's current group.</summary>
        public static void JoinGroup(string email, string groupId, string groupName)
        {
            lock (gate)
            {
                Account account = AccountOf(email);
                account.GroupId = groupId;
                account.GroupName = groupName;
            }
        }

        /// <summary>The account's sign-in then asks for this two-factor code.</summary>
        public static void RequireTwoFactor(string email, string code)
        {
            lock (gate) AccountOf(email).TwoFactorCode = code;
        }

        /// <summary>Ends every session of the account, as the service does when it signs a user out elsewhere.</summary>
        public static void EndSessions(string email)
        {
            lock (gate)
                foreach (string token in sessions.Where(s => string.Equals(s.Value.Email, email, StringComparison.OrdinalIgnoreCase)).Select(s => s.Key).ToList())
                    sessions.Remove(token);
        }

        /// <summary>The bug reports sent to /debug/report, each as its form's fields.</summary>
        public static List<System.Collections.Specialized.NameValueCollection> Reports
        {
            get { lock (gate) return reports.ToList(); }
        }

        /// <summary>The lab reports (JSON bodies) sent to /metrics/goals under the account's sign-ins, oldest first.</summary>
        public static List<string> Goals(string email)
        {
            lock (gate) return accounts.TryGetValue(email, out Account account) ? account.Goals.ToList() : new List<string>();
        }

        /// <summary>Forgets every account, session and report.</summary>
        public static void Reset()
        {
            lock (gate)
            {
                accounts.Clear();
                sessions.Clear();
                reports.Clear();
            }
        }

        // ---- routes ----

        static Response Answer(Request req, Match m)
        {
            string area = m.Groups[1].Value.ToLowerInvariant();
            string rest = m.Groups[2].Value.Trim('/');
            lock (gate)
            {
                switch (area)
                {
                    case "auth": return Auth(req, rest);
                    case "account": return AccountRoute(req, rest);
                    case "inventory": return Inventory(req);
                    case "subjects": return DataJson(req, "labs/subjects.json", "{}");
                    case "remote-settings": return DataJson(req, "labs/remote-settings.json", "{\"settings\":{}}");
                    case "kvstore": return KeyValue(req, rest);
                    case "files": return Files(req, rest);
                    case "assignments": return Assignments(req, rest);
                    case "lesson-plans": return Signed(req) == null ? Refused() : DataJson(req, "labs/lesson-plans/" + Safe(rest) + ".json", null);
                    case "groups": return Signed(req) == null ? Refused() : DataJson(req, "labs/groups/" + Safe(rest) + ".json", null);
                    case "assets": return Signed(req) == null ? Refused() : DataJson(req, "labs/assets/" + Safe(rest) + ".json", null);
                    case "lessons": return Signed(req) == null ? Refused() : DataJson(req, "labs/lessons/" + Safe(rest.Replace("/info", "")) + ".json", null);
                    // A lab report (/metrics/goals) is kept on the signed-in account; other metrics and debug logs are taken and
                    // kept nowhere; bug reports are kept for a test to read.
                    case "metrics":
                        if (rest != "goals" || req.Method != "POST") return Response.Json("{}");
                        Account reporter = Signed(req);
                        if (reporter == null) return Refused();
                        reporter.Goals.Add(req.BodyText);
                        return Response.Json("{}");
                    case "debug":
                        if (rest == "report" && req.Method == "POST") reports.Add(HttpUtility.ParseQueryString(req.BodyText));
                        return Response.Json("{}");
                }
            }
            return Response.NotFound();
        }

        static Response Auth(Request req, string rest)
        {
            switch (rest)
            {
                case "login":
                    if (req.Method != "POST") return Response.NotFound();
                    var form = HttpUtility.ParseQueryString(req.BodyText);
                    string email = form["email"], password = form["password"];
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
                        return Error(400, "Email and password are required", false);
                    Account account = AccountOf(email);
                    if (!string.IsNullOrEmpty(account.TwoFactorCode))
                    {
                        string code = form["code"];
                        if (string.IsNullOrEmpty(code)) return Error(401, "A two-factor code is required", true);
                        if (code != account.TwoFactorCode) return Error(401, "The two-factor code is not right", true);
                    }
                    string token = Guid.NewGuid().ToString("N");
                    sessions[token] = account;
                    return Response.Json(new JsonObject { ["token"] = token }.ToJsonString());
                case "checklogin":
                    return Response.Json(new JsonObject { ["logged_in"] = Signed(req) != null }.ToJsonString());
                case "logout":
                    string bearer = Bearer(req);
                    if (bearer == null || !sessions.Remove(bearer)) return Error(400, "No account is logged in", false);
                    return Response.Json("{}");
            }
            return Response.NotFound();
        }

        static Response AccountRoute(Request req, string rest)
        {
            Account account = Signed(req);
            if (account == null) return Refused();
            if (rest == "info")
                return Response.Json(new JsonObject
                {
                    ["id"] = account.Id,
                    ["name"] = account.Name,
                    ["email"] = account.Email,
                    ["pfp"] = "",
                    ["role"] = "user",
                    ["current_group"] = new JsonObject { ["id"] = account.GroupId, ["name"] = account.GroupName },
                }.ToJsonString());
            if (rest == "display-name" && req.Method == "POST")
            {
                string name = FirstString(req.BodyText);
                if (string.IsNullOrWhiteSpace(name)) return Error(400, "A display name is required", false);
                account.Name = name;
                return Response.Json("{}");
            }
            return Response.NotFound();
        }

        static Response Inventory(Request req)
        {
            Account account = Signed(req);
            if (account == null) return Refused();
            var items = new JsonArray();
            foreach (var (productId, expires) in account.Purchases)
                items.Add(new JsonObject { ["productID"] = productId, ["expires"] = expires });
            return Response.Json(items.ToJsonString());
        }

        static Response KeyValue(Request req, string key)
        {
            Account account = Signed(req);
            if (account == null) return Refused();
            if (req.Method == "GET")
                return account.Values.TryGetValue(key, out string value)
                    ? Response.Json(new JsonObject { ["value"] = value }.ToJsonString())
                    : Error(404, "No value under " + key, false);
            account.Values[key] = FirstString(req.BodyText) ?? "";
            return Response.Json("{}");
        }

        // A user's files are the data folder's labs/files/<email>/ tree: a folder lists its entries, a file id is its path there
        // (escaped, so it is one segment), and reading a file answers 307 to that file among the static files.
        static Response Files(Request req, string rest)
        {
            Account account = Signed(req);
            if (account == null) return Refused();
            string root = Path.Combine(req.DataDir, "labs", "files", account.Email);
            if (rest == "" && req.Method == "GET")
            {
                string folder = Path.GetFullPath(Path.Combine(root, Safe(req.Query["path"] ?? "")));
                var items = new JsonArray();
                if (Directory.Exists(folder) && folder.StartsWith(Path.GetFullPath(root), StringComparison.Ordinal))
                {
                    foreach (string dir in Directory.GetDirectories(folder))
                        items.Add(FileEntry(root, dir, "folder"));
                    foreach (string file in Directory.GetFiles(folder))
                        items.Add(FileEntry(root, file, Routes.ContentTypeOf(file)));
                }
                return Response.Json(items.ToJsonString());
            }
            if (req.Method == "GET" && File.Exists(Path.Combine(root, Safe(rest))))
                return Response.Redirect(req.Server.BaseUrl + "/labs/files/" + Uri.EscapeDataString(account.Email) + "/" + Safe(rest));
            return Response.NotFound();
        }

        static JsonObject FileEntry(string root, string path, string mime)
        {
            return new JsonObject
            {
                ["name"] = Path.GetFileName(path),
                ["id"] = Uri.EscapeDataString(Path.GetRelativePath(root, path).Replace('\\', '/')),
                ["mime_type"] = mime,
                ["modified"] = File.GetLastWriteTimeUtc(path).ToString("o"),
            };
        }

        // Assignments are the data folder's labs/assignments/<id>.json; the list gives the ids not yet marked complete.
        static Response Assignments(Request req, string rest)
        {
            Account account = Signed(req);
            if (account == null) return Refused();
            string folder = Path.Combine(req.DataDir, "labs", "assignments");
            if (rest == "" && req.Method == "GET")
            {
                var ids = new JsonArray();
                if (Directory.Exists(folder))
                    foreach (string file in Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
                    {
                        string id = Path.GetFileNameWithoutExtension(file);
                        if (!account.Marked.Contains(id)) ids.Add(new JsonObject { ["id"] = id });
                    }
                return Response.Json(ids.ToJsonString());
            }
            string[] parts = rest.Split('/');
            if (parts.Length == 2 && parts[1] == "mark" && req.Method == "POST")
            {
                account.Marked.Add(parts[0]);
                return Response.Json("{}");
            }
            return DataJson(req, "labs/assignments/" + Safe(rest) + ".json", null);
        }

        // ---- helpers ----

        static Account AccountOf(string email)
        {
            if (!accounts.TryGetValue(email, out Account account))
            {
                string name = email.Contains('@') ? email.Substring(0, email.IndexOf('@')) : email;
                accounts[email] = account = new Account { Id = "user-" + (accounts.Count + 1), Email = email, Name = name };
            }
            return account;
        }

        static string Bearer(Request req)
        {
            string header = req.Header("Authorization");
            return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        static Account Signed(Request req)
        {
            string token = Bearer(req);
            return token != null && sessions.TryGetValue(token, out Account account) ? account : null;
        }

        static Response Refused() => Error(401, "Not logged in", false);

        static Response Error(int status, string message, bool is2fa) =>
            Response.Json(new JsonObject { ["message"] = message, ["is_2fa"] = is2fa }.ToJsonString(), status);

        static Response DataJson(Request req, string relative, string fallback)
        {
            string file = Path.Combine(req.DataDir, relative);
            if (File.Exists(file)) return Response.Json(File.ReadAllText(file));
            return fallback == null ? Response.NotFound() : Response.Json(fallback);
        }

        // Keeps a client's path inside its folder: no rooted paths and no "..".
        static string Safe(string path) =>
            string.Join("/", (Uri.UnescapeDataString(path ?? "")).Replace('\\', '/').Split('/').Where(p => p.Length > 0 && p != "." && p != ".."));

        // The first string value of a JSON object body ({"value": ...}, {"name": ...}), else the body as text.
        static string FirstString(string body)
        {
            try
            {
                if (JsonNode.Parse(body) is JsonObject o)
                    foreach (var pair in o)
                        if (pair.Value is JsonValue v && v.TryGetValue(out string s)) return s;
            }
            catch (JsonException) { }
            return body;
        }
    }
}

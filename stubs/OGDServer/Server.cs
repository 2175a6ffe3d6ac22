// Stand-in for the ministries' online membership sites and for the version service (not the real
// servers): a small HTTP server on 127.0.0.1 that serves the pages and calls the app's
// OGDDataAccess and VersionControlAccess make, under each site's host name
// (http://127.0.0.1:PORT/HOST/PATH), doing the work on the data of a JSON file (data.json).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Web;

namespace OGDServer
{
    public class Data
    {
        /// <summary>A data file may name a base file and replace only its version or sites.</summary>
        public string Base { get; set; }
        public VersionService Version { get; set; }
        public Dictionary<string, Site> Sites { get; set; }
    }

    public class VersionService
    {
        public string Platform { get; set; }
        public string ApiId { get; set; }
        public string Key { get; set; }
        public string Secret { get; set; }
        public Dictionary<string, string> Latest { get; set; }
    }

    public class Site
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Area> Areas { get; set; } = new List<Area>();
        public List<string> ActivityTypes { get; set; } = new List<string>();
        public List<Member> Members { get; set; } = new List<Member>();
        public List<SiteActivity> Activities { get; set; } = new List<SiteActivity>();
        [JsonIgnore] public List<Attendance> Attendance { get; } = new List<Attendance>();

        /// <summary>The area and every area below it.</summary>
        public List<Area> Tree(string str_area_id)
        {
            var lis_tree = Areas.Where(a => a.Id == str_area_id).ToList();
            for (int i = 0; i < lis_tree.Count; i++) lis_tree.AddRange(Areas.Where(a => a.Parent == lis_tree[i].Id));
            return lis_tree;
        }

        /// <summary>The path from the top area, as "A > B > C".</summary>
        public string FullName(Area area)
        {
            Area parent = Areas.FirstOrDefault(a => a.Id == area.Parent);
            return parent == null ? area.Name : FullName(parent) + " > " + area.Name;
        }
    }

    public class User { public string Username { get; set; } public string Password { get; set; } public string Area { get; set; } }
    public class Area { public string Id { get; set; } public string Parent { get; set; } public string Name { get; set; } }

    public class Member
    {
        public string Last { get; set; }
        public string First { get; set; }
        public string Middle { get; set; }
        public string Nick { get; set; }
        public string Birthday { get; set; }
        public string Wedding { get; set; }
        public string Id { get; set; }
        public string Rfid { get; set; }
        public string Gender { get; set; }
        public string Service { get; set; }
        public string Area { get; set; }
    }

    /// <summary>Start and End are days from today.</summary>
    public class SiteActivity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Venue { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public string Area { get; set; }
    }

    public class Attendance { public string ActivityId; public string MemberId; public string Rfid; public string Timestamp; }

    public class Server
    {
        static readonly JsonSerializerOptions JSO_OPTIONS = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
        static readonly byte[] ABY_PHOTO = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");
        const string STR_VERSION_HOST = "api.versioncontrol.example";
        const string STR_VERSION_PATH = "acs_version_control/public/api/acs/";

        readonly HttpListener hlis_listener = new HttpListener();
        readonly Dictionary<string, (string, User)> dic_sessions = new Dictionary<string, (string, User)>();

        /// <summary>The data served; replacing it starts the sites afresh.</summary>
        public Data Data { get; set; }
        public string BaseUrl { get; }
        public Site this[string str_host] => Data.Sites[str_host];

        public static string DefaultDataFile => Path.Combine(AppContext.BaseDirectory, "data.json");

        Server(Data data, int int_port)
        {
            Data = data;
            BaseUrl = "http://127.0.0.1:" + int_port + "/";
            hlis_listener.Prefixes.Add(BaseUrl);
        }

        public static Data Load(string str_file)
        {
            Data data = JsonSerializer.Deserialize<Data>(File.ReadAllText(str_file), JSO_OPTIONS);
            if (data.Base == null) return data;
            Data base_data = Load(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(str_file)), data.Base));
            base_data.Version = data.Version ?? base_data.Version;
            base_data.Sites = data.Sites ?? base_data.Sites;
            return base_data;
        }

        /// <summary>Serves the data file on the port, or on a free one for port 0.</summary>
        public static Server Start(int int_port, string str_data_file)
        {
            if (int_port == 0)
            {
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                int_port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
            }
            var server = new Server(Load(str_data_file), int_port);
            server.hlis_listener.Start();
            new Thread(server.Serve) { IsBackground = true, Name = "OGDServer" }.Start();
            return server;
        }

        public void Stop() => hlis_listener.Close();

        static void Main(string[] args)
        {
            int int_port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            Server server = Start(int_port, args.Length > 1 ? args[1] : DefaultDataFile);
            Console.WriteLine("Serving " + server.BaseUrl + "HOST/... until end of input");
            Console.In.ReadToEnd();
            server.Stop();
        }

        void Serve()
        {
            while (hlis_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = hlis_listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx.Request, ctx.Response); }
                catch (Exception e) { Console.Error.WriteLine("OGDServer: " + e); ctx.Response.StatusCode = 500; }
                try { ctx.Response.Close(); } catch (Exception) { }
            }
        }

        static void Send(HttpListenerResponse res, string str_body, string str_type = "text/html; charset=utf-8", Encoding enc = null)
        {
            res.ContentType = str_type;
            byte[] aby_body = (enc ?? Encoding.UTF8).GetBytes(str_body);
            res.OutputStream.Write(aby_body, 0, aby_body.Length);
        }

        void Handle(HttpListenerRequest req, HttpListenerResponse res)
        {
            string[] parts = req.Url.AbsolutePath.TrimStart('/').Split('/', 2);
            string str_host = parts[0], str_path = parts.Length > 1 ? parts[1] : "";
            if (str_host == STR_VERSION_HOST && str_path.StartsWith(STR_VERSION_PATH) && req.HttpMethod == "POST")
            {
                Send(res, LatestVersion(str_path.Substring(STR_VERSION_PATH.Length).Split('/')), "application/json");
                return;
            }
            if (!Data.Sites.TryGetValue(str_host, out Site site))
            {
                res.StatusCode = 404;
                return;
            }
            NameValueCollection form = req.HttpMethod == "POST" ? ReadForm(req) : new NameValueCollection();
            if (str_path == "login.aspx")
            {
                Send(res, req.HttpMethod == "POST" && form["btnLogin"] != null ? Login(site, str_host, form, res) : LoginPage(""));
                return;
            }
            Cookie cookie = req.Cookies["ASP.NET_SessionId"];
            if (cookie == null || !dic_sessions.TryGetValue(cookie.Value, out var session) || session.Item1 != str_host)
            {
                Send(res, LoginPage(""));
                return;
            }
            User user = session.Item2;
            string str_area = form["txtAreaID"] ?? user.Area;
            switch (str_path)
            {
                case "default.aspx":
                    Send(res, "<html><head><title>Home</title></head><body>Welcome, " + WebUtility.HtmlEncode(user.Username) + "</body></html>");
                    break;
                case "rfid/rfid_exportmembers.aspx":
                    if (form["btnGO"] == null) Send(res, FormPage(user, "btnGO", "Export"));
                    else Send(res, ExportMembers(site, str_area), "text/csv; charset=iso-8859-1", Encoding.Latin1);
                    break;
                case "rfid/rfid_exportphotos.aspx":
                    if (form["btnGO"] == null) Send(res, FormPage(user, "btnGO", "Export"));
                    else ExportPhotos(site, str_area, res);
                    break;
                case "rfid/rfid_importattendancebyactivity.aspx":
                    if (form["btnImport"] == null) Send(res, FormPage(user, "btnImport", "Import"));
                    else Send(res, "<html><body><textarea name=\"txtHistory\">" + WebUtility.HtmlEncode(Import(site, str_area, form)) + "</textarea></body></html>");
                    break;
                case "activity_util.aspx":
                    Send(res, "<html><body><select name=\"cboType\">" + string.Concat(site.ActivityTypes.Select((t, i) => "<option value=\"" + (i + 1) + "\">" + WebUtility.HtmlEncode(t) + "</option>")) + "</select></body></html>");
                    break;
                case "_json.aspx":
                    Send(res, Json(site, req.QueryString), "application/json");
                    break;
                default:
                    res.StatusCode = 404;
                    break;
            }
        }

        string LatestVersion(string[] args)
        {
            VersionService ver = Data.Version;
            bool boo_known = args.Length == 4 && args[0] == ver.Platform && args[1] == ver.ApiId && args[2] == ver.Key && args[3] == ver.Secret;
            return boo_known ? JsonSerializer.Serialize(ver.Latest) : "{\"error\":\"Unknown platform, key or secret.\"}";
        }

        static NameValueCollection ReadForm(HttpListenerRequest req)
        {
            string str_body;
            using (var reader = new StreamReader(req.InputStream, Encoding.Latin1)) str_body = reader.ReadToEnd();
            if (!req.ContentType.StartsWith("multipart/form-data")) return HttpUtility.ParseQueryString(str_body);
            var form = new NameValueCollection();
            string str_boundary = "--" + req.ContentType.Split("boundary=")[1];
            foreach (string str_part in str_body.Split(str_boundary).Skip(1))
            {
                int int_end = str_part.IndexOf("\r\n\r\n");
                if (int_end < 0) continue;
                string str_name = str_part.Substring(0, int_end).Split("name=\"")[1].Split('"')[0];
                string str_value = str_part.Substring(int_end + 4);
                form[str_name] = str_value.EndsWith("\r\n") ? str_value.Substring(0, str_value.Length - 2) : str_value;
            }
            return form;
        }

        static string Hidden(string str_name, string str_value) => "<input type=\"hidden\" name=\"" + str_name + "\" value=\"" + str_value + "\" />";

        /// <summary>
        /// The hidden __VIEWSTATE, __VIEWSTATEGENERATOR and __EVENTVALIDATION fields are fixed
        /// strings on every page, and the posted values are never checked. ASP.NET Web Forms builds
        /// these fields for each page and validates them on postback.
        /// </summary>
        static string WebForm(string str_head, string str_fields) =>
            "<html><head><title>Membership</title>" + str_head + "</head><body><form method=\"post\">" +
            Hidden("__VIEWSTATE", "dDwtMTI3OTMzNDM4NDs7Pg==") + Hidden("__VIEWSTATEGENERATOR", "C2EE9ABB") + Hidden("__EVENTVALIDATION", "/wEWAgLk") +
            str_fields + "</form></body></html>";

        static string LoginPage(string str_error) => WebForm("",
            "<input name=\"txtUsername\" /><input type=\"password\" name=\"txtPassword\" /><input type=\"submit\" name=\"btnLogin\" value=\"Login\" />" + str_error);

        static string FormPage(User user, string str_button, string str_label) =>
            WebForm("<script>var page = { areaid: \"" + user.Area + "\" };</script>",
                "<input name=\"txtAreaID\" value=\"" + user.Area + "\" /><input type=\"submit\" name=\"" + str_button + "\" value=\"" + str_label + "\" />");

        string Login(Site site, string str_host, NameValueCollection form, HttpListenerResponse res)
        {
            User user = site.Users.FirstOrDefault(u => u.Username == form["txtUsername"] && u.Password == form["txtPassword"]);
            if (user == null) return LoginPage("<span>Invalid Credentials!</span>");
            string str_token = Guid.NewGuid().ToString("N");
            dic_sessions[str_token] = (str_host, user);
            res.AppendHeader("Set-Cookie", "ASP.NET_SessionId=" + str_token + "; path=/" + str_host + "/");
            return "<html><head><title>Home</title></head><body>Welcome, " + WebUtility.HtmlEncode(user.Username) + "</body></html>";
        }

        static string Date(string str_iso) => string.IsNullOrEmpty(str_iso) ? "" : DateTime.ParseExact(str_iso, "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("M/d/yyyy", CultureInfo.InvariantCulture);

        /// <summary>The member export as CSV, with CRLF line ends as a Windows web server sends them.</summary>
        static string ExportMembers(Site site, string str_area)
        {
            var lis_areas = site.Tree(str_area).Select(a => a.Id).ToList();
            var sb = new StringBuilder("LAST,FIRST,MIDDLE,NICK,BIRTHDAY,WEDDING,MEMBERID,RFID,GENDER,SERVICE,AREA\r\n");
            foreach (Member m in site.Members.Where(m => lis_areas.Contains(m.Area)))
                sb.Append(string.Join(",", m.Last, m.First, m.Middle, m.Nick, Date(m.Birthday), Date(m.Wedding), m.Id, m.Rfid, m.Gender, m.Service, m.Area) + "\r\n");
            return sb.ToString();
        }

        static void ExportPhotos(Site site, string str_area, HttpListenerResponse res)
        {
            var lis_areas = site.Tree(str_area).Select(a => a.Id).ToList();
            res.ContentType = "application/zip";
            using (var mem = new MemoryStream())
            {
                using (var zip = new ZipArchive(mem, ZipArchiveMode.Create, true))
                    foreach (Member m in site.Members.Where(m => lis_areas.Contains(m.Area)))
                        using (Stream entry = zip.CreateEntry(m.Id + ".jpg").Open()) entry.Write(ABY_PHOTO, 0, ABY_PHOTO.Length);
                mem.Position = 0;
                mem.CopyTo(res.OutputStream);
            }
        }

        static string Json(Site site, NameValueCollection query)
        {
            string str_key = query["key"] ?? "";
            IEnumerable<object> results;
            var lis_tree = site.Tree(query["areaid"]);
            if (query["fn"] == "AREA")
                results = lis_tree.Where(a => a.Name.Contains(str_key, StringComparison.OrdinalIgnoreCase)).Select(a => new { id = a.Id, text = site.FullName(a) });
            else
                results = site.Activities.Where(a => lis_tree.Any(t => t.Id == a.Area) && a.Name.Contains(str_key, StringComparison.OrdinalIgnoreCase))
                    .Select(a => new { id = a.Id, text = a.Name + " at " + a.Venue + " (" + Day(a.Start) + " - " + Day(a.End) + ")" });
            return JsonSerializer.Serialize(new { results });
        }

        static string Day(int int_days) => DateTime.Today.AddDays(int_days).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// Imports the CSV of the upload: activity id 0 creates the activity packed in the ACTIVITY
        /// column as Name*Type*MM/dd/yyyy*MM/dd/yyyy*Venue. Returns the import log.
        /// </summary>
        static string Import(Site site, string str_area, NameValueCollection form)
        {
            string[] lines = (form["txtFile"] ?? "").Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            string[] header = lines.FirstOrDefault()?.Split(',') ?? new string[0];
            var rows = lines.Skip(1).Select(l => l.Split(',')).Where(r => r.Length == header.Length).ToList();
            int Col(string str_name) => Array.IndexOf(header, str_name);
            SiteActivity act = site.Activities.FirstOrDefault(a => a.Id == form["txtActivityID"]);
            if (act == null && form["txtActivityID"] == "0" && rows.Count > 0)
            {
                string[] packed = rows[0][Col("ACTIVITY")].Split('*');
                int Days(string str_date) => (DateTime.ParseExact(str_date, "MM/dd/yyyy", CultureInfo.InvariantCulture) - DateTime.Today).Days;
                act = new SiteActivity
                {
                    Id = (site.Activities.Select(a => a.Id).Concat(site.Attendance.Select(a => a.ActivityId)).Select(int.Parse).DefaultIfEmpty(500).Max() + 1).ToString(),
                    Name = packed[0], Type = packed[1], Start = Days(packed[2]), End = Days(packed[3]), Venue = packed[4], Area = str_area
                };
                site.Activities.Add(act);
            }
            if (act == null) return "Activity not found; nothing was imported.";
            var log = new StringBuilder("Activity: " + act.Name + " (ID " + act.Id + ")\n");
            int int_imported = 0;
            foreach (string[] row in rows)
            {
                string str_member = row[Col("MEMBERIDNO")], str_rfid = row[Col("RFIDNO")];
                bool boo_known = site.Members.Any(m => (str_member != "" && m.Id == str_member) || (str_rfid != "" && m.Rfid == str_rfid));
                if (!boo_known)
                {
                    log.Append("Unknown member: " + (str_member != "" ? str_member : str_rfid) + "\n");
                    continue;
                }
                site.Attendance.Add(new Attendance { ActivityId = act.Id, MemberId = str_member, Rfid = str_rfid, Timestamp = row[Col("TIMESTAMP")] });
                int_imported++;
            }
            log.Append(int_imported + " of " + rows.Count + " row(s) imported.");
            return log.ToString();
        }
    }
}

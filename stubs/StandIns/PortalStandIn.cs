// Stand-in for the inventory portal and its single sign-on that ZALNOZA.SOLVEREL.Inventory (AlrerenEngine) reaches at
// fixed hosts (management.alreren123.biz/.com, sso.alreren123.biz/.com). The real portal can't be had:
// this serves HTTPS on 127.0.0.1:443 with the certificate stubs/setup.sh makes, and tells the hosts
// apart by the Host header (stubs/run.sh points them here). Sign-in is a plain stand-in: the pages
// carry the forms and fields the engine walks, for the stand-in's one user. The inventory API is a
// small working replacement over an in-memory stock seeded at start; it answers only a live session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class PortalStandIn : IDisposable
    {
        public const string User = "standin.user";
        public const string Password = "standin-pass";
        public const int UserBranch = 42;
        public const int Branch = 1, Warehouse = 2;

        private class Location
        {
            public int Id, TypeId;
            public string Name, Address, Zip;
        }

        private class Serial
        {
            public string Number, Sku, State;
            public int LocationId, LocationTypeId;
            public DateTime LastScan;
        }

        private class Request
        {
            public string Method, Path, Host, Body;
            public Dictionary<string, string> Query = new Dictionary<string, string>(), Form = new Dictionary<string, string>();
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Cookie(string name) => (Headers.TryGetValue("Cookie", out var c) ? c : "").Split(';')
                .Select(p => p.Trim().Split(new[] { '=' }, 2)).Where(p => p.Length == 2 && p[0] == name).Select(p => p[1]).FirstOrDefault();
        }

        private class Response
        {
            public int Status = 200;
            public string ContentType = "text/html", Body = "", SetCookie;
        }

        private readonly X509Certificate2 _certificate;
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 443);
        private readonly Dictionary<string, string> _samlRequests = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _states = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _samlResponses = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _skus = new Dictionary<string, string> { ["PHN-A1"] = "Acme A1 Phone", ["PHN-B2"] = "Bolt B2 Phone", ["SIM-3"] = "SIM Starter Kit" };
        private readonly List<Location> _locations = new List<Location>
        {
            new Location { Id = UserBranch, TypeId = Branch, Name = "Downtown Branch", Address = "100 Main St", Zip = "33101" },
            new Location { Id = 43, TypeId = Branch, Name = "Airport Branch", Address = "200 Airport Rd", Zip = "33142" },
            new Location { Id = 7, TypeId = Warehouse, Name = "Central Warehouse", Address = "1 Depot Way", Zip = "33166" },
        };
        private readonly List<Serial> _serials = new List<Serial>();

        public static PortalStandIn Start(string pfxPath = null) => new PortalStandIn(pfxPath ?? FindPfx());

        /// <summary>stubs/certs/portal.pfx, found from the running assembly's folder upward.</summary>
        private static string FindPfx()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "stubs", "certs", "portal.pfx");
                if (File.Exists(path)) { return path; }
            }
            throw new FileNotFoundException("stubs/certs/portal.pfx is missing: run stubs/setup.sh");
        }

        private PortalStandIn(string pfxPath)
        {
            _certificate = new X509Certificate2(pfxPath, "");
            void Add(string sku, int count, string state, int location)
            {
                for (var i = 1; i <= count; i++)
                {
                    _serials.Add(new Serial { Number = $"{sku.Substring(4)}-{_serials.Count(s => s.Sku == sku) + 1:D4}", Sku = sku, State = state,
                        LocationId = location, LocationTypeId = Branch, LastScan = DateTime.Today.AddDays(-i) });
                }
            }
            Add("PHN-A1", 3, "InStock", UserBranch);
            Add("PHN-B2", 1, "InStock", UserBranch);
            Add("SIM-3", 2, "InStock", 43);
            Add("PHN-A1", 1, "InTransit", UserBranch);
            Add("PHN-B2", 1, "InTransit", UserBranch);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Stop();

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(_certificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    Request request;
                    while ((request = Read(ssl)) != null)
                    {
                        Response response;
                        lock (_serials) { response = Handle(request); }
                        var body = Encoding.UTF8.GetBytes(response.Body);
                        // Every non-200 status gets the reason phrase Error here, rather than the
                        // standard HTTP phrase for that code.
                        var head = $"HTTP/1.1 {response.Status} {(response.Status == 200 ? "OK" : "Error")}\r\nContent-Type: {response.ContentType}; charset=utf-8\r\n" +
                            $"Content-Length: {body.Length}\r\n" + (response.SetCookie == null ? "" : $"Set-Cookie: {response.SetCookie}\r\n") + "\r\n";
                        var bytes = Encoding.ASCII.GetBytes(head).Concat(body).ToArray();
                        ssl.Write(bytes, 0, bytes.Length);
                        ssl.Flush();
                    }
                }
            }
            catch (Exception)
            {
                // A client that leaves or fails the handshake ends only its own connection.
            }
        }

        /// <summary>
        /// Only a body sized by Content-Length is read; a chunked request body, which HTTP/1.1
        /// servers are required to accept, is not understood by this reader.
        /// </summary>
        private static Request Read(Stream stream)
        {
            var head = new StringBuilder();
            int b;
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if ((b = stream.ReadByte()) < 0) { return null; }
                head.Append((char)b);
            }
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var first = lines[0].Split(' ');
            var request = new Request { Method = first[0] };
            foreach (var line in lines.Skip(1))
            {
                var colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
            }
            request.Host = request.Headers["Host"].Split(':')[0].ToLowerInvariant();
            var target = first[1].Split(new[] { '?' }, 2);
            request.Path = target[0];
            request.Query = Pairs(target.Length > 1 ? target[1] : "");
            var length = request.Headers.TryGetValue("Content-Length", out var l) ? int.Parse(l) : 0;
            var body = new byte[length];
            for (var read = 0; read < length;)
            {
                var n = stream.Read(body, read, length - read);
                if (n <= 0) { return null; }
                read += n;
            }
            request.Body = Encoding.UTF8.GetString(body);
            if (request.Headers.TryGetValue("Content-Type", out var type) && type.StartsWith("application/x-www-form-urlencoded"))
            {
                request.Form = Pairs(request.Body);
            }
            return request;
        }

        private static Dictionary<string, string> Pairs(string text)
        {
            var pairs = new Dictionary<string, string>();
            foreach (var pair in text.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2)))
            {
                pairs[Uri.UnescapeDataString(pair[0].Replace('+', ' '))] = pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "";
            }
            return pairs;
        }

        private static string NewId() => Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static string Html(string title, string body) => $"<!DOCTYPE html><html><head><title>{title}</title></head><body>{body}</body></html>";

        private static string Encode(string value) => WebUtility.HtmlEncode(value);

        private static Response Page(string title, string body) => new Response { Body = Html(title, body) };

        private static Response Json(object value, int status = 200) => new Response { Status = status, ContentType = "application/json", Body = JsonConvert.SerializeObject(value) };

        private Response Handle(Request request)
        {
            var tld = request.Host.EndsWith(".com") ? "com" : "biz";
            var sso = $"https://sso.alreren123.{tld}/";
            if (request.Host.StartsWith("sso."))
            {
                return HandleSso(request, sso);
            }
            var session = request.Cookie("PortalSession");
            var user = session != null && _sessions.TryGetValue(session, out var u) ? u : null;
            Response InventoryPage() => Page("Inventory Management", $"<h1>Inventory Management</h1><p>Signed in as {Encode(user)}, branch {UserBranch}</p>");

            if (request.Method == "POST" && request.Path == "/Inventory/Account/Assertion")
            {
                if (!request.Form.TryGetValue("SAMLResponse", out var saml) || !_samlResponses.TryGetValue(saml, out user))
                {
                    return Page("Sign-in failed", "<p>The assertion is not valid.</p>");
                }
                _samlResponses.Remove(saml);
                session = NewId();
                _sessions[session] = user;
                var inventoryPage = InventoryPage();
                inventoryPage.SetCookie = $"PortalSession={session}; Path=/; Secure; HttpOnly";
                return inventoryPage;
            }
            if (request.Path == "/Inventory/Home/LogOut")
            {
                if (session != null) { _sessions.Remove(session); }
                return Page("Signed out", $"<form id=\"theform\" method=\"post\" action=\"{sso}idp/logout\"><input type=\"hidden\" name=\"ReturnUrl\" value=\"{Encode(request.Query.TryGetValue("ReturnUrl", out var r) ? r : "")}\"/></form>");
            }
            if (user == null)
            {
                if (request.Path.StartsWith("/Inventory/api/"))
                {
                    return Json(new { Message = "Authorization has been denied for this request." }, 401);
                }
                // The SAMLRequest value is a random id kept in _samlRequests, not the
                // base64-encoded SAML XML that the SAML 2.0 POST binding carries; the sign-on side
                // accepts it only by looking that id up.
                var samlRequest = NewId();
                _samlRequests[samlRequest] = $"https://{request.Host}{request.Path}";
                return Page("Redirecting", $"<form id=\"theForm\" method=\"post\" action=\"{sso}idp/SSO.saml2\">" +
                    $"<input type=\"hidden\" name=\"SAMLRequest\" value=\"{samlRequest}\"/><input type=\"hidden\" name=\"RelayState\" value=\"{Encode(_samlRequests[samlRequest])}\"/></form>");
            }
            switch (request.Path)
            {
                case "/Inventory/api/InventoryMgmtApi/GetListStockUnitsByPage": return Json(StockUnits(request.Query));
                case "/Inventory/api/InventoryMgmtApi/ListHandsetsByPage": return Json(Handsets(request.Query));
                case "/Inventory/api/InventoryMgmtApi/GetSearchLocations": return SearchLocations(request.Query);
                case "/Inventory/api/InventoryMgmtApi/MagicBoxScanIn": return Json(ScanIn(JObject.Parse(request.Body), user));
                case "/Inventory/api/InventoryMgmtApi/MagicBoxScanOut": return ScanOut(JObject.Parse(request.Body), user);
                default: return InventoryPage();
            }
        }

        private Response HandleSso(Request request, string sso)
        {
            string CredentialsPage(string state, string message) =>
                Html("Sign In", $"<p>{message}</p><form method=\"post\" action=\"idp/login\"><input type=\"text\" name=\"Username\"/>" +
                    $"<input type=\"password\" name=\"Password\"/><input type=\"hidden\" id=\"State\" name=\"State\" value=\"{state}\"/></form>");

            if (request.Method == "POST" && request.Path == "/idp/SSO.saml2")
            {
                if (!request.Form.TryGetValue("SAMLRequest", out var saml) || !_samlRequests.TryGetValue(saml, out var returnUrl))
                {
                    return Page("Error", "<p>Unknown SAMLRequest.</p>");
                }
                _samlRequests.Remove(saml);
                var state = NewId();
                _states[state] = returnUrl;
                return new Response { Body = CredentialsPage(state, "Sign in to continue.") };
            }
            if (request.Method == "POST" && request.Path == "/idp/login")
            {
                var form = request.Form;
                if (!form.TryGetValue("State", out var state) || !_states.TryGetValue(state, out var returnUrl))
                {
                    return Page("Error", "<p>The sign-in has expired.</p>");
                }
                if (form.TryGetValue("Username", out var user) && user == User && form.TryGetValue("Password", out var password) && password == Password)
                {
                    _states.Remove(state);
                    // The SAMLResponse is likewise an opaque one-use id mapped to the user, with
                    // no signed assertion inside; the assertion endpoint accepts it only through
                    // that lookup and then removes it.
                    var saml = NewId();
                    _samlResponses[saml] = user;
                    var assertion = new Uri(new Uri(returnUrl), "/Inventory/Account/Assertion");
                    return Page("Signing in", $"<form id=\"postForm\" method=\"post\" action=\"{assertion}\">" +
                        $"<input type=\"hidden\" id=\"RelayState\" name=\"RelayState\" value=\"{Encode(returnUrl)}\"/><input type=\"hidden\" id=\"SAMLResponse\" name=\"SAMLResponse\" value=\"{saml}\"/></form>");
                }
                return new Response { Body = CredentialsPage(state, "The user name or password is incorrect.") };
            }
            return Page("Signed out", "<p>You are signed out.</p>");
        }

        private static int Number(Dictionary<string, string> query, string key, int fallback)
        {
            return query.TryGetValue(key, out var value) && int.TryParse(value, out var n) ? n : fallback;
        }

        private object StockUnits(Dictionary<string, string> query)
        {
            var units = _serials.Where(s => s.State == "InStock" && s.LocationId == UserBranch && s.LocationTypeId == Branch)
                .GroupBy(s => s.Sku).OrderBy(g => g.Key).ToList();
            if (query.TryGetValue("order[0][dir]", out var dir) && dir == "desc") { units.Reverse(); }
            var page = units.Skip(Number(query, "start", 0)).Take(Number(query, "length", 10)).Select(g => new
            {
                CarrierId = "1", ItemCode = g.Key, Description = _skus[g.Key], Quantity = g.Count(), ShipmentDate = g.Max(s => s.LastScan).ToString("s"),
                SapDeliveryNumber = "", PoNumber = "", CarrierCode = "METRO", TotalRecords = units.Count
            });
            return new { recordsTotal = units.Count, recordsFiltered = units.Count, handsets = page };
        }

        private object Handsets(Dictionary<string, string> query)
        {
            var sku = query.TryGetValue("sku", out var s) ? s : "";
            var serials = _serials.Where(x => x.Sku == sku && x.LocationId == UserBranch && x.LocationTypeId == Branch).OrderByDescending(x => x.LastScan).ToList();
            var page = serials.Skip(Number(query, "start", 0)).Take(Number(query, "length", 10)).Select(x => new
            {
                InventoryId = (_serials.IndexOf(x) + 1).ToString(), CarrierCode = "METRO", CarrierId = "1", IsLocked = x.State != "InStock", LockStatus = x.State,
                LastScanDate = x.LastScan.ToString("s"), LastScanDateFormat = x.LastScan.ToString("MM/dd/yyyy"), LastScanUsername = User, PoNumber = "", SapDeliveryNumber = "",
                SerialNumber = x.Number, ShipmentDate = x.LastScan.ToString("s"), ShipmentDateFormat = x.LastScan.ToString("MM/dd/yyyy"), Sku = x.Sku,
                Location = _locations.First(l => l.Id == x.LocationId && l.TypeId == x.LocationTypeId).Name, Checked = "false", TotalRecords = serials.Count.ToString()
            });
            return new { recordsTotal = serials.Count.ToString(), recordsFiltered = serials.Count.ToString(), handsets = page };
        }

        private Response SearchLocations(Dictionary<string, string> query)
        {
            string Field(string key) => query.TryGetValue(key, out var v) ? v : "";
            var filled = new[] { "address", "businessName", "zip" }.Where(k => Field(k) != "").ToList();
            var branch = Number(query, "branchCode", 0);
            var warehouse = Number(query, "warehouseId", 0);
            if (filled.Count + (branch != 0 ? 1 : 0) + (warehouse != 0 ? 1 : 0) != 1)
            {
                return Json(new { Message = "Fill exactly one search field." }, 400);
            }
            bool Contains(string text, string part) => text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
            var found = _locations.Where(l => branch != 0 ? l.TypeId == Branch && l.Id == branch
                : warehouse != 0 ? l.TypeId == Warehouse && l.Id == warehouse
                : filled[0] == "address" ? Contains(l.Address, Field("address"))
                : filled[0] == "zip" ? l.Zip == Field("zip")
                : Contains(l.Name, Field("businessName")));
            return Json(found.Select(l => new { EntityId = l.Id, EntityTypeId = l.TypeId, LocationType = l.TypeId == Branch ? "Branch" : "Warehouse", BusinessName = l.Name, l.Address, l.Zip }));
        }

        private object ScanIn(JObject body, string user)
        {
            var results = body["SerialNumbers"].Select(t => (string)t).Select(number =>
            {
                var serial = _serials.FirstOrDefault(s => s.Number == number);
                if (serial == null) { return new { SerialNumber = number, Success = false, Message = "Serial not found" }; }
                if (serial.LocationId != UserBranch || serial.LocationTypeId != Branch) { return new { SerialNumber = number, Success = false, Message = "Serial is not shipped to this branch" }; }
                if (serial.State != "InTransit") { return new { SerialNumber = number, Success = false, Message = "Serial was already received" }; }
                serial.State = "InStock";
                serial.LastScan = DateTime.Now;
                return new { SerialNumber = number, Success = true, Message = $"Received at branch {UserBranch} by {user}" };
            }).ToList();
            return new { Received = results.Count(r => r.Success), Failed = results.Count(r => !r.Success), Results = results };
        }

        private Response ScanOut(JObject body, string user)
        {
            var destinationId = (int)body["DestinationEntityId"];
            var destinationType = (int)body["DestinationTypeId"];
            var destination = _locations.FirstOrDefault(l => l.Id == destinationId && l.TypeId == destinationType);
            if (destination == null)
            {
                return Json(new { Message = $"Destination {destinationId} of type {destinationType} not found" }, 400);
            }
            var results = body["SerialNumbers"].Select(t => (string)t).Select(number =>
            {
                var serial = _serials.FirstOrDefault(s => s.Number == number && s.State == "InStock" && s.LocationId == UserBranch && s.LocationTypeId == Branch);
                if (serial == null) { return new { SerialNumber = number, Success = false, Message = "Serial is not in stock at this branch" }; }
                serial.State = "InTransit";
                serial.LocationId = destination.Id;
                serial.LocationTypeId = destination.TypeId;
                serial.LastScan = DateTime.Now;
                return new { SerialNumber = number, Success = true, Message = $"Shipped to {destination.Name} by {user}" };
            }).ToList();
            return Json(new { Shipped = results.Count(r => r.Success), Failed = results.Count(r => !r.Success), Results = results });
        }
    }
}

// Stands in for the app's remote servers (not part of the app): what each host does for this app.
// Service Bus and Notification Hubs (*.servicebus.windows.net, *.servicebus.example) check the
// SharedAccessSignature and keep messages, notifications and registrations in the state folder;
// every other host serves files from the web folder (laid out host/path) and the portal's pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Backend
{
    /// <summary>keys.txt: "namespace keyName key" per line; the keys the app's connection strings carry.</summary>
    sealed class Keys
    {
        readonly Dictionary<(string, string), string> keys = new Dictionary<(string, string), string>();

        public static Keys Load(string path)
        {
            var k = new Keys();
            foreach (var line in File.ReadAllLines(path))
            {
                var f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 3 && !f[0].StartsWith("#")) k.keys[(f[0].ToLowerInvariant(), f[1])] = f[2];
            }
            return k;
        }

        public string Find(string ns, string keyName) => keys.TryGetValue((ns.ToLowerInvariant(), keyName), out var key) ? key : null;
    }

    sealed class Hosts
    {
        const string Atom = "http://www.w3.org/2005/Atom";
        const string UploadReply = "\r\n<html>\r\n<body>\r\n<p> Upload complete. </p>\r\n</body>\r\n</html>";
        readonly string web, state;
        readonly Keys keys;
        readonly object gate = new object();

        public Hosts(string web, string state, Keys keys) { this.web = web; this.state = state; this.keys = keys; }

        public (Response, string) Handle(Request r)
        {
            if (r.Host.EndsWith(".servicebus.windows.net") || r.Host.EndsWith(".servicebus.example")) return Bus(r);
            return Web(r);
        }

        // ---------------- Service Bus and Notification Hubs ----------------

        (Response, string) Bus(Request r)
        {
            string ns = r.Host.Split('.')[0];
            var seg = r.Path.Trim('/').Split('/');
            string entity = seg[0];
            string denied = CheckToken(r, ns, entity);
            if (denied != null)
                return (new Response(401, $"<Error><Code>401</Code><Detail>{WebUtility.HtmlEncode(denied)}</Detail></Error>", "application/xml; charset=utf-8"), "denied: " + denied);

            string dir = Path.Combine(state, r.Host, entity);
            // Unlike Notification Hubs, a notification sent here is only stored as the next
            // numbered file, and no device ever receives it.
            if (seg.Length == 2 && seg[1] == "messages" && r.Method == "POST")
            {
                string file;
                lock (gate) file = Store(dir, "msg", r.ToFile());
                string format = r.Header("ServiceBusNotification-Format");
                string kind = format != null ? "notification (" + format + ")" : "message";
                var resp = new Response(201, "", null);
                if (format != null)
                    resp.With("TrackingId", Guid.NewGuid().ToString())
                        .With("Location", $"https://{r.Host}/{entity}/messages/{Path.GetFileNameWithoutExtension(file)}");
                return (resp, $"stored {kind} {Rel(file)}: {OneLine(r.Body)}");
            }
            // Only receive-and-delete is served here. A peek-lock POST to messages/head gets 404,
            // and the timeout query parameter is not read, so an empty queue answers 204 at once
            // rather than waiting as Service Bus does.
            if (seg.Length == 3 && seg[1] == "messages" && seg[2] == "head" && r.Method == "DELETE")
            {
                lock (gate)
                {
                    var oldest = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.msg").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
                    if (oldest == null) return (new Response(204, "", null), "no message");
                    var (req, body) = ReadStored(oldest);
                    var enqueued = File.GetLastWriteTimeUtc(oldest);
                    File.Delete(oldest);
                    var seq = long.Parse(Path.GetFileNameWithoutExtension(oldest));
                    var resp = new Response(200, body, req.Header("Content-Type") ?? "application/octet-stream")
                        .With("BrokerProperties", $"{{\"SequenceNumber\":{seq},\"EnqueuedTimeUtc\":\"{enqueued:R}\"}}");
                    return (resp, $"received and deleted {Rel(oldest)}: {OneLine(body)}");
                }
            }
            if (seg.Length >= 2 && seg[1] == "registrations") return Registrations(r, dir, seg.Length > 2 ? seg[2] : null);
            return (new Response(404, "<Error><Code>404</Code><Detail>No such entity operation.</Detail></Error>", "application/xml; charset=utf-8"), "no such operation");
        }

        /// <summary>Null when the SharedAccessSignature verifies for this namespace and entity, else why not.</summary>
        string CheckToken(Request r, string ns, string entity)
        {
            var auth = r.Header("Authorization") ?? r.Header("ServiceBusAuthorization");
            if (auth == null || !auth.StartsWith("SharedAccessSignature ")) return "no SharedAccessSignature";
            var f = new Dictionary<string, string>();
            foreach (var part in auth.Substring("SharedAccessSignature ".Length).Split('&'))
            {
                var kv = part.Split('=', 2);
                if (kv.Length == 2) f[kv[0].Trim()] = kv[1].Trim();
            }
            if (!f.TryGetValue("sr", out var sr) || !f.TryGetValue("sig", out var sig) || !f.TryGetValue("se", out var se) || !f.TryGetValue("skn", out var skn))
                return "token lacks sr, sig, se or skn";
            // Any key listed for the namespace allows every operation, whereas Service Bus also
            // checks that the key's rule holds Send, Listen or Manage rights.
            var key = keys.Find(ns, skn);
            if (key == null) return $"no key named {skn} in namespace {ns}";
            if (!long.TryParse(se, out long expiry) || expiry <= DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return "token expired";
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sr + "\n" + se)));
                if (expected != WebUtility.UrlDecode(sig)) return "signature does not verify";
            }
            // The token names the namespace and entity (https://{namespace}.servicebus.../{entity});
            // both Service Bus host suffixes the app uses name the same namespaces.
            if (!Uri.TryCreate(WebUtility.UrlDecode(sr), UriKind.Absolute, out var res)) return "sr is no URI";
            var srPath = res.AbsolutePath.Trim('/');
            // Only the host's first label and the first path segment are compared, so a token for
            // any path under the entity passes. Service Bus accepts a token only for resources
            // that its sr prefixes.
            if (!string.Equals(res.Host.Split('.')[0], ns, StringComparison.OrdinalIgnoreCase)
                || (srPath.Length > 0 && !string.Equals(srPath.Split('/')[0], entity, StringComparison.OrdinalIgnoreCase)))
                return "token is for " + res;
            return null;
        }

        (Response, string) Registrations(Request r, string hubDir, string id)
        {
            string dir = Path.Combine(hubDir, "registrations");
            lock (gate)
            {
                Directory.CreateDirectory(dir);
                if (id == null && r.Method == "GET")
                {
                    var filter = r.QueryValue("$filter");
                    string channel = null;
                    if (filter != null && filter.StartsWith("ChannelUri eq '") && filter.EndsWith("'"))
                        channel = filter.Substring(15, filter.Length - 16);
                    int top = int.TryParse(r.QueryValue("$top"), out int t) ? t : 100;
                    var found = Directory.GetFiles(dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal)
                        .Select(f => XElement.Load(f)).Where(d => channel == null || Channel(d) == channel).Take(top).ToList();
                    var feed = new XElement(XName.Get("feed", Atom), new XElement(XName.Get("title", Atom), "Registrations"),
                        found.Select(d => Entry(r, d)));
                    return (Xml(200, feed), $"listed {found.Count} registration(s)" + (channel != null ? " for channel " + channel : ""));
                }
                if (id == null && r.Method == "POST" || id != null && r.Method == "PUT")
                {
                    var desc = XElement.Parse(Encoding.UTF8.GetString(r.Body)).Descendants(XName.Get("content", Atom)).Elements().FirstOrDefault();
                    if (desc == null) return (new Response(400, "no registration description\n"), "bad registration");
                    id ??= $"{Random.Shared.NextInt64()}-{Random.Shared.NextInt64()}-1";
                    var ns = desc.Name.Namespace;
                    desc.Element(ns + "RegistrationId")?.Remove();
                    desc.AddFirst(new XElement(ns + "RegistrationId", id));
                    string file = Path.Combine(dir, SafeName(id) + ".xml");
                    bool existed = File.Exists(file);
                    desc.Save(file);
                    return (Xml(existed || r.Method == "POST" ? 200 : 201, Entry(r, desc)),
                        $"{(existed ? "updated" : "created")} {desc.Name.LocalName} {id} channel {Channel(desc)} in {Rel(file)}");
                }
                if (id != null)
                {
                    string file = Path.Combine(dir, SafeName(id) + ".xml");
                    if (!File.Exists(file))
                        return (new Response(404, "<Error><Code>404</Code><Detail>Registration not found.</Detail></Error>", "application/xml; charset=utf-8"), "no registration " + id);
                    if (r.Method == "GET") return (Xml(200, Entry(r, XElement.Load(file))), "read registration " + id);
                    if (r.Method == "DELETE") { File.Delete(file); return (new Response(200, "", null), "deleted registration " + id); }
                }
                return (new Response(405, ""), "method not allowed");
            }
        }

        static string Channel(XElement desc) =>
            desc.Elements().FirstOrDefault(e => e.Name.LocalName != "RegistrationId" && e.Name.LocalName.EndsWith("RegistrationId")
                || e.Name.LocalName == "ChannelUri" || e.Name.LocalName == "DeviceToken")?.Value;

        static XElement Entry(Request r, XElement desc)
        {
            var id = desc.Elements().First(e => e.Name.LocalName == "RegistrationId").Value;
            return new XElement(XName.Get("entry", Atom),
                new XElement(XName.Get("id", Atom), $"https://{r.Host}{r.Path.Split("/registrations")[0]}/registrations/{id}"),
                new XElement(XName.Get("title", Atom), new XAttribute("type", "text"), id),
                new XElement(XName.Get("updated", Atom), DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")),
                new XElement(XName.Get("content", Atom), new XAttribute("type", "application/xml"), desc));
        }

        static Response Xml(int status, XElement e) =>
            new Response(status, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + e.ToString(SaveOptions.DisableFormatting), "application/atom+xml;type=entry;charset=utf-8");

        // ---------------- Web hosts ----------------

        (Response, string) Web(Request r)
        {
            string path = r.Path;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (name.Equals("upload.aspx", StringComparison.OrdinalIgnoreCase) && r.Method == "POST")
            {
                string dir = Path.Combine(state, r.Host, Folder(path));
                var stored = new List<string>();
                lock (gate)
                {
                    foreach (var (fileName, data) in Uploads(r))
                    {
                        Directory.CreateDirectory(dir);
                        string file = fileName != null ? Path.Combine(dir, SafeName(Path.GetFileName(fileName))) : Next(dir, "bin");
                        File.WriteAllBytes(file, data);
                        stored.Add($"{Rel(file)} ({data.Length} bytes)");
                    }
                }
                return (new Response(200, UploadReply, "text/html; charset=utf-8"), "stored upload " + (stored.Count > 0 ? string.Join(", ", stored) : "(no file)"));
            }
            if ((name.Equals("ErrReport.aspx", StringComparison.OrdinalIgnoreCase) || name.Equals("AmazonWrite.aspx", StringComparison.OrdinalIgnoreCase))
                && (r.Method == "POST" || r.Method == "GET"))
            {
                string file;
                lock (gate) file = Store(Path.Combine(state, r.Host, path.Trim('/')), "msg", r.ToFile());
                return (new Response(200, ""), $"recorded {Rel(file)}: {OneLine(r.Body)}");
            }
            // Login with Amazon is a sign-in service, not rebuilt: this plain stand-in gives a new token for a code.
            if (r.Host == "api.amazon.com" && path == "/auth/o2/token" && r.Method == "POST")
            {
                var form = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(r.Body));
                // client_id, client_secret and redirect_uri are not checked. A refresh_token grant
                // is refused with invalid_grant here, though Login with Amazon accepts that grant
                // type.
                if (form["grant_type"] != "authorization_code" || string.IsNullOrEmpty(form["code"]))
                    return (new Response(400, "{\"error\":\"invalid_grant\"}", "application/json"), "token refused");
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                return (new Response(200, $"{{\"access_token\":\"Atza|{token}\",\"refresh_token\":\"Atzr|{token}\",\"token_type\":\"bearer\",\"expires_in\":3600}}", "application/json"),
                    "token for code " + form["code"]);
            }
            if (r.Method != "GET" && r.Method != "HEAD") return (new Response(404, "not found\n"), "nothing here");
            if (path.Split('/').Any(p => p == "..")) return (new Response(404, "not found\n"), "refused path");
            string local = Path.Combine(web, r.Host, path.TrimStart('/'));
            if (Directory.Exists(local)) local = Path.Combine(local, "index.html");
            if (!File.Exists(local)) return (new Response(404, "not found\n"), $"not in web folder ({r.Host}{path})");
            var bytes = File.ReadAllBytes(local);
            return (new Response(200, bytes, ContentType(local, bytes)), $"served {Path.GetRelativePath(web, local)} ({bytes.Length} bytes)");
        }

        static string Folder(string path)
        {
            var t = path.Trim('/');
            return t.Contains('/') ? t.Substring(0, t.LastIndexOf('/')) : "";
        }

        /// <summary>The files of a multipart/form-data body (name from filename=), or the whole body.</summary>
        static IEnumerable<(string, byte[])> Uploads(Request r)
        {
            var type = r.Header("Content-Type") ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (!type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) || b < 0)
            {
                if (r.Body.Length > 0) yield return (null, r.Body);
                yield break;
            }
            var delimiter = Encoding.ASCII.GetBytes("--" + type.Substring(b + 9).Split(';')[0].Trim('"'));
            var body = r.Body;
            int pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                int partStart = pos + delimiter.Length;
                if (partStart + 2 <= body.Length && body[partStart] == '-' && body[partStart + 1] == '-') break;
                partStart += 2;
                int next = IndexOf(body, delimiter, partStart);
                if (next < 0) break;
                int headEnd = IndexOf(body, new byte[] { 13, 10, 13, 10 }, partStart);
                if (headEnd < 0 || headEnd > next) break;
                string head = Encoding.UTF8.GetString(body, partStart, headEnd - partStart);
                int dataStart = headEnd + 4, dataEnd = next - 2;
                string fileName = null;
                int fn = head.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
                if (fn >= 0) fileName = head.Substring(fn + 10, head.IndexOf('"', fn + 10) - fn - 10);
                if (fileName != null) yield return (fileName, body[dataStart..Math.Max(dataStart, dataEnd)]);
                pos = next;
            }
        }

        static int IndexOf(byte[] data, byte[] what, int from)
        {
            for (int i = from; i <= data.Length - what.Length; i++)
            {
                int j = 0;
                while (j < what.Length && data[i + j] == what[j]) j++;
                if (j == what.Length) return i;
            }
            return -1;
        }

        static string ContentType(string file, byte[] bytes)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".xml": return "text/xml; charset=utf-8";
                case ".rss": return "application/rss+xml; charset=utf-8";
                case ".txt": return "text/plain; charset=utf-8";
                case ".json": return "application/json; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case "": return bytes.Length > 0 && (bytes[0] == '<' || bytes[0] == 0xEF) ? "text/xml; charset=utf-8" : "application/octet-stream";
                default: return "application/octet-stream";
            }
        }

        // ---------------- State folder ----------------

        /// <summary>Writes the next numbered file (000001.msg, 000002.msg, …) in dir.</summary>
        static string Store(string dir, string ext, byte[] content)
        {
            Directory.CreateDirectory(dir);
            var file = Next(dir, ext);
            File.WriteAllBytes(file, content);
            return file;
        }

        static string Next(string dir, string ext)
        {
            long max = Directory.GetFiles(dir, "*." + ext)
                .Select(f => long.TryParse(Path.GetFileNameWithoutExtension(f), out long n) ? n : 0).DefaultIfEmpty(0).Max();
            return Path.Combine(dir, (max + 1).ToString("D6") + "." + ext);
        }

        static (Request, byte[]) ReadStored(string file)
        {
            var bytes = File.ReadAllBytes(file);
            int split = -1;
            for (int i = 0; i + 1 < bytes.Length; i++) if (bytes[i] == '\n' && bytes[i + 1] == '\n') { split = i; break; }
            var req = new Request();
            foreach (var line in Encoding.UTF8.GetString(bytes, 0, Math.Max(split, 0)).Split('\n').Skip(1))
            {
                int c = line.IndexOf(':');
                if (c > 0) req.Headers.Add(new(line.Substring(0, c), line.Substring(c + 1).Trim()));
            }
            return (req, split < 0 ? Array.Empty<byte>() : bytes[(split + 2)..]);
        }

        static string SafeName(string name) =>
            new string(name.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_').ToArray()).TrimStart('.');

        string Rel(string file) => Path.GetRelativePath(state, file);

        static string OneLine(byte[] body)
        {
            var text = Encoding.UTF8.GetString(body).Replace("\r", "\\r").Replace("\n", "\\n");
            return text.Length > 300 ? text.Substring(0, 300) + "…" : text;
        }
    }
}

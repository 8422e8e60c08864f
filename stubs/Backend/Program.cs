// Stands in for the app's remote servers (not part of the app): an HTTPS proxy on 127.0.0.1 that
// answers CONNECT with a certificate it mints for the host, and serves the requests in the tunnel.
// Usage: Backend PORT WEB_FOLDER STATE_FOLDER   (PORT 0 picks a free port)
// First line printed: "PROXY 127.0.0.1:PORT CA /path/to/ca.pem"; then one line per request.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Backend
{
    static class Program
    {
        static Authority authority;
        static Hosts hosts;

        static async Task<int> Main(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Backend PORT WEB_FOLDER STATE_FOLDER");
                return 2;
            }
            string web = Path.GetFullPath(args[1]), state = Path.GetFullPath(args[2]);
            Directory.CreateDirectory(state);
            authority = new Authority();
            string caPath = Path.Combine(state, "ca.pem");
            // A new CA key is made on every start, so this ca.pem has to be trusted again after
            // each restart.
            File.WriteAllText(caPath, authority.Pem);
            hosts = new Hosts(web, state, Keys.Load(Path.Combine(AppContext.BaseDirectory, "keys.txt")));

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.WriteLine($"PROXY 127.0.0.1:{port} CA {caPath}");
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        static async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var net = client.GetStream();
                    var reader = new HttpReader(net);
                    var first = await reader.ReadRequestAsync(null);
                    if (first == null) return;
                    if (first.Method == "CONNECT")
                    {
                        // The port is dropped, and requests in the tunnel use this host rather
                        // than their own Host header, so every port of a host answers alike.
                        string host = first.Target.Split(':')[0].ToLowerInvariant();
                        await net.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                        using var tls = new SslStream(net, false);
                        await tls.AuthenticateAsServerAsync(new SslServerAuthenticationOptions
                        {
                            ServerCertificateContext = authority.For(host),
                            ClientCertificateRequired = false,
                        });
                        var inner = new HttpReader(tls);
                        Request r;
                        while ((r = await inner.ReadRequestAsync(tls)) != null)
                        {
                            r.Host = host;
                            if (!await AnswerAsync(r, tls)) break;
                        }
                    }
                    else
                    {
                        // A plain proxy request names its absolute URI ("GET http://host/path HTTP/1.1").
                        var r = first;
                        do
                        {
                            if (!Uri.TryCreate(r.Target, UriKind.Absolute, out var uri))
                            {
                                await new Response(400, "proxy requests need an absolute URI\n").WriteAsync(net, false, false);
                                break;
                            }
                            r.Host = uri.Host.ToLowerInvariant();
                            r.Target = uri.PathAndQuery;
                            if (!await AnswerAsync(r, net)) break;
                        } while ((r = await reader.ReadRequestAsync(net)) != null);
                    }
                }
                catch (Exception e) when (e is IOException || e is AuthenticationException || e is SocketException || e is InvalidDataException)
                {
                }
            }
        }

        static async Task<bool> AnswerAsync(Request r, Stream s)
        {
            Response response;
            string what;
            try { (response, what) = hosts.Handle(r); }
            catch (Exception e) { response = new Response(500, e.Message + "\n"); what = "error " + e.GetType().Name + ": " + e.Message; }
            Console.WriteLine($"[backend] {r.Host} {r.Method} {r.Target} {what} {response.Status}");
            await response.WriteAsync(s, r.Method == "HEAD", r.KeepAlive);
            return r.KeepAlive;
        }
    }

    /// <summary>The local CA, and one certificate per host (subject alternative name = host).</summary>
    sealed class Authority
    {
        readonly X509Certificate2 ca;
        readonly ConcurrentDictionary<string, SslStreamCertificateContext> leaves = new ConcurrentDictionary<string, SslStreamCertificateContext>();

        public Authority()
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=AlvaVel Backend local CA, O=AlvaVel stand-in", key, HashAlgorithmName.SHA256);
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            ca = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
        }

        public string Pem => ca.ExportCertificatePem() + "\n";

        public SslStreamCertificateContext For(string host) => leaves.GetOrAdd(host, h =>
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var req = new CertificateRequest("CN=" + h, key, HashAlgorithmName.SHA256);
            var san = new SubjectAlternativeNameBuilder();
            if (IPAddress.TryParse(h, out var ip)) san.AddIpAddress(ip); else san.AddDnsName(h);
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            req.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(req.PublicKey, false));
            req.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            var serial = RandomNumberGenerator.GetBytes(16);
            serial[0] &= 0x7f;
            using var issued = req.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), ca.NotAfter.AddDays(-1), serial);
            var leaf = issued.CopyWithPrivateKey(key);
            return SslStreamCertificateContext.Create(leaf, new X509Certificate2Collection(ca), offline: true);
        });
    }
}

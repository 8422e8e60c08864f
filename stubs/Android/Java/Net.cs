// Stand-in for the host: the Java.Net types the app calls (URI, URL connections over HTTP, network interfaces); not part of the app.
using System.Collections.Generic;
using System.Net.Http;
using Android.Stub;

namespace Java.Net
{
    public class URISyntaxException : Java.Lang.Exception
    {
        public URISyntaxException(string input, string reason) : base(reason + ": " + input) { }
    }

    public class MalformedURLException : Java.IO.IOException
    {
        public MalformedURLException(string message) : base(message) { }
    }

    public class SocketException : Java.IO.IOException
    {
        public SocketException(string message) : base(message) { }
    }

    public class ConnectException : SocketException
    {
        public ConnectException(string message) : base(message) { }
    }

    public sealed class URI : Java.Lang.Object
    {
        readonly string text;
        public URI(string str)
        {
            if (str == null) throw new Java.Lang.NullPointerException("str");
            // Only these characters are checked here; java.net.URI also rejects other malformed
            // input, such as a bad percent escape.
            int bad = str.IndexOfAny(new[] { ' ', '"', '<', '>', '\\', '^', '`', '{', '|', '}' });
            if (bad >= 0) throw new URISyntaxException(str, "Illegal character at index " + bad);
            text = str;
        }
        public override string ToString() => text;
    }

    public sealed class URL : Java.Lang.Object
    {
        readonly System.Uri uri;
        public URL(string spec)
        {
            // Only http and https are accepted here, while java.net.URL also takes file, ftp and
            // jar URLs.
            if (!System.Uri.TryCreate(spec, System.UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                throw new MalformedURLException("no protocol: " + spec);
        }
        public URLConnection OpenConnection() => new URLConnection(uri);
        public override string ToString() => uri.OriginalString;
    }

    /// <summary>An HTTP connection: reading InputStream makes the GET request.</summary>
    public class URLConnection : Java.Lang.Object
    {
        static readonly HttpClient client = new HttpClient();
        readonly System.Uri uri;
        internal URLConnection(System.Uri uri) { this.uri = uri; }

        public System.IO.Stream InputStream
        {
            get
            {
                HttpResponseMessage response;
                try { response = client.GetAsync(uri).GetAwaiter().GetResult(); }
                catch (HttpRequestException e) { throw new ConnectException("Failed to connect to " + uri.Host + ": " + e.Message); }
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound || response.StatusCode == System.Net.HttpStatusCode.Gone) throw new Java.IO.FileNotFoundException(uri.ToString());
                if (!response.IsSuccessStatusCode) throw new Java.IO.IOException("Server returned HTTP response code: " + (int)response.StatusCode + " for URL: " + uri);
                var copy = new System.IO.MemoryStream();
                response.Content.ReadAsStream().CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
        }
    }

    /// <summary>The device's interfaces; the Wi-Fi hardware address is hidden from apps from Android 11 on.</summary>
    public sealed class NetworkInterface : Java.Lang.Object
    {
        readonly byte[] address;
        NetworkInterface(string name, byte[] address) { Name = name; this.address = address; }
        public string Name { get; }
        public byte[] GetHardwareAddress() => address == null || Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.R ? null : (byte[])address.Clone();

        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get
            {
                var list = new List<Java.Lang.Object> { new NetworkInterface("lo", null) };
                if (Device.WiFi) list.Add(new NetworkInterface("wlan0", Device.MacAddress));
                if (Device.Internet && !Device.WiFi) list.Add(new NetworkInterface("rmnet0", null));
                return new Java.Util.Enumeration(list);
            }
        }
    }
}

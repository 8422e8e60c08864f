// Stand-in for the host: Android.Net (URIs, the connectivity manager on the device's network state); not part of the app.
using Android.Stub;

namespace Android.Net
{
    /// <summary>Parses leniently, as Android does: malformed text gives a null scheme rather than an error.</summary>
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => uriString == null ? throw new Java.Lang.NullPointerException("uriString") : new Uri(uriString);

        public string Scheme
        {
            get
            {
                int colon = text.IndexOf(':');
                if (colon <= 0) return null;
                int stop = text.IndexOfAny(new[] { '/', '?', '#' });
                return stop >= 0 && stop < colon ? null : text.Substring(0, colon);
            }
        }

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal static readonly ConnectivityManager Instance = new ConnectivityManager();

        /// <summary>Null without any network, as on Android.</summary>
        public NetworkInfo ActiveNetworkInfo => Device.WiFi || Device.Internet ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }
        public bool IsConnected => true;
    }
}

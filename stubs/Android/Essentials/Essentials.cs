// Stand-in for the host: the Xamarin.Essentials members the app calls, on the device's data folder, network and location; not part of the app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Stub;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }
        /// <summary>
        /// Only keeps this activity; Essentials registers lifecycle callbacks, so its
        /// CurrentActivity follows whichever activity is resumed.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) => CurrentActivity = activity;

        /// <summary>Answers the permission requests Essentials made itself; the app makes none through it.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Device.DataDir;
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }
    public enum ConnectionProfile { Unknown = 0, Bluetooth = 1, Cellular = 2, Ethernet = 3, WiFi = 4 }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }
        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Device.Internet ? NetworkAccess.Internet : Device.WiFi ? NetworkAccess.Local : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var profiles = new List<ConnectionProfile>();
                if (Device.WiFi) profiles.Add(ConnectionProfile.WiFi);
                else if (Device.Internet) profiles.Add(ConnectionProfile.Cellular);
                return profiles;
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal static void RaiseChanged() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        internal static void Reset() => ConnectivityChanged = null;
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    /// <summary>
    /// Unlike the Essentials Location, this one has no accuracy, timestamp, speed or course.
    /// </summary>
    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude}";
    }

    public static class Geolocation
    {
        /// <summary>The current fix, null when there is none yet; fails without location permission or with location off.</summary>
        public static Task<Location> GetLocationAsync()
        {
            if (!Device.Granted.Contains("android.permission.ACCESS_FINE_LOCATION") && !Device.Granted.Contains("android.permission.ACCESS_COARSE_LOCATION"))
                return Task.FromException<Location>(new PermissionException("LocationWhenInUse permission was not granted: Denied"));
            if (!Device.LocationEnabled)
                return Task.FromException<Location>(new FeatureNotEnabledException("Location services are not enabled on device."));
            var fix = Device.CurrentLocation;
            if (fix == null) return Task.FromResult<Location>(null);
            return Task.FromResult(new Location(fix.Latitude, fix.Longitude)
            {
                Altitude = fix.HasAltitude ? fix.Altitude : (double?)null
            });
        }
    }
}

// Stand-in for the host: the fused location provider of Google Play services; not part of the app.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Stub;

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public interface IFusedLocationProviderClient : Android.Runtime.IJavaObject
    {
        Android.Gms.Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Looper looper);
        Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallback callback);
    }

    /// <summary>Registered callbacks get each fix that Device.SetLocation makes, on the main loop.</summary>
    public class FusedLocationProviderClient : Java.Lang.Object, IFusedLocationProviderClient
    {
        /// <summary>
        /// The request and looper are ignored: fixes arrive whenever the device sets one, on the
        /// main loop, not at the requested interval or on the given looper.
        /// </summary>
        public Android.Gms.Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Looper looper)
        {
            CheckPermission();
            lock (Device.LocationCallbacks) if (!Device.LocationCallbacks.Contains(callback)) Device.LocationCallbacks.Add(callback);
            var fix = Device.CurrentLocation;
            if (fix != null && Device.LocationEnabled)
                Device.Post(() => callback.OnLocationResult(LocationResult.Create(new List<Android.Locations.Location> { new Android.Locations.Location(fix) })));
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        public Android.Gms.Tasks.Task RemoveLocationUpdates(LocationCallback callback)
        {
            lock (Device.LocationCallbacks) Device.LocationCallbacks.Remove(callback);
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        static void CheckPermission()
        {
            if (!Device.Granted.Contains("android.permission.ACCESS_FINE_LOCATION") && !Device.Granted.Contains("android.permission.ACCESS_COARSE_LOCATION"))
                throw new Java.Lang.SecurityException("Client must have ACCESS_COARSE_LOCATION or ACCESS_FINE_LOCATION permission to perform any location operations.");
        }
    }

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;

        public long Interval { get; private set; } = 3600000;
        public long FastestInterval { get; private set; } = 600000;
        public int Priority { get; private set; } = PriorityBalancedPowerAccuracy;

        public static LocationRequest Create() => new LocationRequest();
        public LocationRequest SetInterval(long millis) { Interval = millis; return this; }
        public LocationRequest SetFastestInterval(long millis) { FastestInterval = millis; return this; }
        public LocationRequest SetPriority(int priority) { Priority = priority; return this; }
    }

    public class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public sealed class LocationResult : Java.Lang.Object
    {
        public IList<Android.Locations.Location> Locations { get; }
        LocationResult(IList<Android.Locations.Location> locations) { Locations = locations; }
        public static LocationResult Create(IList<Android.Locations.Location> locations) => new LocationResult(locations);
        public Android.Locations.Location LastLocation => Locations.LastOrDefault();
    }
}

// Stand-in for the host: Android.Content.PM (package manager, permissions, manifest enums); not part of the app.
using Android.Stub;

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ForegroundService { TypeLocation = 8, TypeSpecialUse = 0x40000000 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1, FullSensor = 10 }
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    /// <summary>Only the app itself is installed: any other package (such as the premium app) is not.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == Components.PackageName ? new PackageInfo { PackageName = packageName, VersionName = Components.VersionName } : throw new NameNotFoundException(packageName);

        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Components.PackageName && Device.LauncherActivity != null ? new Intent(Android.App.Application.Context, Device.LauncherActivity) : null;

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

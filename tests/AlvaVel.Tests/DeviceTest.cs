global using Device = Android.Stub.Device;
using System.Reflection;
using Android.Stub;
using Xunit;

// The app keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlvaVel.Tests
{
    /// <summary>
    /// Boots the stand-in device with a fresh data folder for each test, as a new phone with the
    /// app installed, and reads what the device printed and what the backend stored.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        protected static readonly Assembly App = typeof(AlvaVel.MainActivity).Assembly;
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "alvavel-test", Guid.NewGuid().ToString("N"));

        protected DeviceTest()
        {
            Device.Reset();
            lock (Device.Granted) Device.Granted.Clear();
            Device.PermissionAnswer = true;
            Device.SdkInt = 34;
            Device.Locale = "de-DE";
            Device.SetNetwork(true, true);
            Device.CanSendSms = Device.CanReceiveSms = true;
            Device.Boot(DataDir, App);
        }

        public void Dispose()
        {
            Device.Idle(5);
            Device.Reset();
        }

        protected static void Grant(params string[] permissions)
        {
            lock (Device.Granted) foreach (var p in permissions) Device.Granted.Add("android.permission." + p);
        }

        /// <summary>Stores settings as the app does (shared preferences "NEUSP").</summary>
        protected static void Store(params (string Key, string Value)[] values)
        {
            var editor = Android.App.Application.Context.GetSharedPreferences("NEUSP", Android.Content.FileCreationMode.MultiProcess).Edit();
            foreach (var (key, value) in values) editor.PutString(key, value);
            editor.Commit();
        }

        protected static string Stored(string key) =>
            Android.App.Application.Context.GetSharedPreferences("NEUSP", Android.Content.FileCreationMode.MultiProcess).GetString(key, null);

        protected static string[] Printed(string kind)
        {
            lock (Device.Output) return Device.Output.Where(l => l.StartsWith("[" + kind + "] ")).Select(l => l.Substring(kind.Length + 3)).ToArray();
        }

        /// <summary>Waits until the condition holds (the app works on timers and the pool too).</summary>
        protected static bool WaitFor(Func<bool> condition, double seconds = 30)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>The bodies of what the backend stored for host/entity, oldest first.</summary>
        protected static string[] Received(string host, string entity)
        {
            string state = Environment.GetEnvironmentVariable("BACKEND_STATE") ?? throw new InvalidOperationException("run the tests behind the backend (test.sh)");
            string dir = Path.Combine(state, host, entity);
            if (!Directory.Exists(dir)) return System.Array.Empty<string>();
            return Directory.GetFiles(dir, "*.msg").OrderBy(f => f).Select(f =>
            {
                string text = File.ReadAllText(f);
                int body = text.IndexOf("\n\n", StringComparison.Ordinal);
                return body < 0 ? "" : text.Substring(body + 2);
            }).ToArray();
        }

        /// <summary>Starts the app from the launcher and opens a page from the navigation.</summary>
        protected static void StartApp()
        {
            Device.Launch(Device.LauncherActivity);
            Device.Idle(30);
        }
    }
}

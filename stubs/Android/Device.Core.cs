// Stand-in for the host: the device's core (boot, main loop, components, touch input); not part of the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Stub
{
    public static partial class Device
    {
        /// <summary>The app the device runs.</summary>
        public static Assembly App { get; private set; }
        /// <summary>The SDK level Build.VERSION.SdkInt reports.</summary>
        public static int SdkInt { get; set; } = 34;
        /// <summary>The device's language, e.g. "de-DE".</summary>
        public static string Locale { get; set; } = "de-DE";
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 2340;
        /// <summary>Pixels per dp, for layout sizes.</summary>
        public static float Density { get; set; } = 2.75f;
        /// <summary>Permissions the user has granted (manifest names, e.g. android.permission.SEND_SMS).</summary>
        public static readonly HashSet<string> Granted = new HashSet<string>();
        /// <summary>What the user answers to a permission request: true grants it.</summary>
        public static bool PermissionAnswer { get; set; } = true;
        /// <summary>Exceptions that escaped app code on the main loop or a worker (on a phone, the app would have crashed).</summary>
        public static readonly List<Exception> Crashes = new List<Exception>();

        static MainLoop loop;
        internal static MainLoop Loop => loop;
        internal static bool OnMainThread => loop != null && Thread.CurrentThread == loop.Thread;

        /// <summary>Boots the device with its data folder and the app; creates the Application on the main loop.</summary>
        public static void Boot(string dataDir, Assembly app)
        {
            DataDir = dataDir;
            System.IO.Directory.CreateDirectory(dataDir);
            App = app;
            UseNetworkProxy();
            loop ??= new MainLoop("main");
            Components.Load(app);
            ResourceFiles.Forget();
            RunOnMain(() => { Application.Current = new Application(); Application.Current.OnCreate(); });
        }

        /// <summary>Queues the action onto the main loop.</summary>
        public static void Post(Action action) => loop.Post(_ => action(), null);

        /// <summary>Runs the action on the main loop and waits for it; rethrows what it threw.</summary>
        public static void RunOnMain(Action action)
        {
            if (OnMainThread) { action(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                loop.Post(_ => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T RunOnMain<T>(Func<T> f)
        {
            T result = default;
            RunOnMain(() => { result = f(); });
            return result;
        }

        static int work;
        internal static void BeginWork() => Interlocked.Increment(ref work);
        internal static void EndWork() => Interlocked.Decrement(ref work);

        /// <summary>
        /// Waits until the device is idle: the main loop has had nothing to do for quietMs, no async void
        /// method started on it is still running, and no IntentService, job or push handler is at work.
        /// False on timeout (e.g. a handler that never ends).
        /// </summary>
        public static bool Idle(TimeSpan timeout, int quietMs = 100)
        {
            if (loop == null) return true;
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !loop.WaitIdle(left, quietMs)) return false;
                if (Volatile.Read(ref work) == 0 && loop.AsyncOperations == 0) return true;
                Thread.Sleep(10);
            }
        }

        public static bool Idle(double seconds = 10) => Idle(TimeSpan.FromSeconds(seconds));

        /// <summary>Clears activities, services, receivers, jobs, dialogs, notifications and printed output; wipes the data folder if asked.</summary>
        public static void Reset(bool wipeData = false)
        {
            if (loop != null)
            {
                RunOnMain(() =>
                {
                    lock (Activity.Stack) Activity.Stack.Clear();
                    Service.KillProcess();
                    lock (Service.Running) Service.Running.Clear();
                    lock (BroadcastReceiver.Registered) BroadcastReceiver.Registered.Clear();
                    AndroidX.LocalBroadcastManager.Content.LocalBroadcastManager.Reset();
                    Android.App.Job.JobScheduler.CancelAll();
                    lock (AlertDialog.Showing) AlertDialog.Showing.Clear();
                    lock (NotificationManager.Active) NotificationManager.Active.Clear();
                    ResetPeripheral();
                });
                Idle(5);
            }
            lock (Output) Output.Clear();
            lock (Crashes) Crashes.Clear();
            SharedPreferences.Forget();
            if (wipeData && System.IO.Directory.Exists(DataDir))
            {
                System.IO.Directory.Delete(DataDir, true);
                System.IO.Directory.CreateDirectory(DataDir);
            }
        }

        /// <summary>The class marked [Activity(MainLauncher = true)] in the app.</summary>
        public static Type LauncherActivity => App?.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        /// <summary>Starts an activity as the launcher does.</summary>
        public static void Launch(Type activity) =>
            RunOnMain(() => Application.Context.StartActivity(new Intent(Application.Context, activity).AddFlags(ActivityFlags.NewTask)));

        /// <summary>Delivers a broadcast from the system (incoming SMS, Bluetooth, screen on/off …).</summary>
        public static void Broadcast(Intent intent) => Post(() => Application.Context.SendBroadcast(intent));

        // ---- what is on screen, and touch input (all on the main loop) ----

        /// <summary>The activity in front, or null.</summary>
        public static Activity CurrentActivity { get { lock (Activity.Stack) return Activity.Top; } }

        /// <summary>The view with that id (a Resource.Id name or number) in the front activity; a shown one first.</summary>
        public static View Find(string id)
        {
            return RunOnMain(() =>
            {
                int number = int.TryParse(id, out int n) ? n : ResourceFiles.Id("Id", id);
                if (number == 0) number = ResourceFiles.IdIgnoreCase(id);
                if (number == 0) throw new ArgumentException("no view id named " + id);
                var all = Activity.Top?.ContentView?.Walk().Where(v => v.Id == number).ToList() ?? new List<View>();
                return all.FirstOrDefault(v => v.IsShown) ?? all.FirstOrDefault()
                    ?? throw new ArgumentException("no view " + id + " on screen (" + (Activity.Top?.GetType().Name ?? "no activity") + ")");
            });
        }

        public static T Find<T>(string id) where T : View => Find(id) as T ?? throw new ArgumentException("view " + id + " is no " + typeof(T).Name);

        static bool Touchable(View v) => v.IsShown && v.Enabled;

        /// <summary>A tap: Click (a switch or radio button flips first). False when the view is hidden or disabled.</summary>
        public static bool Tap(string id)
        {
            var v = Find(id);
            return RunOnMain(() => { if (!Touchable(v)) return false; v.PerformClick(); return true; });
        }

        /// <summary>Typing into a field: its text becomes the given text (TextChanged).</summary>
        public static bool Type(string id, string text)
        {
            var v = Find<TextView>(id);
            return RunOnMain(() => { if (!Touchable(v)) return false; v.Text = text; return true; });
        }

        /// <summary>Follows a link in a web view, as a tap on it or a page's redirect would.</summary>
        public static bool Open(string id, string url)
        {
            var v = Find<Android.Webkit.WebView>(id);
            return RunOnMain(() => { if (!v.IsShown) return false; v.Follow(url); return true; });
        }

        /// <summary>Picks an item: a spinner's entry (ItemSelected) or a grid's cell (ItemClick).</summary>
        public static bool Pick(string id, int position)
        {
            var v = Find<AdapterView>(id);
            return RunOnMain(() =>
            {
                if (!Touchable(v)) return false;
                if (v is Spinner) { v.Select(position, false); return true; }
                return v.ClickItem(position);
            });
        }

        /// <summary>Moves a seek bar's thumb to n (ProgressChanged from the user).</summary>
        public static bool Seek(string id, int progress)
        {
            var v = Find<SeekBar>(id);
            return RunOnMain(() => { if (!Touchable(v)) return false; v.SetProgress(progress, true); return true; });
        }

        /// <summary>Pulls down: a SwipeRefreshLayout refreshes (when enabled); a grid is over-pulled at its edge (scroll states, no Scroll).</summary>
        public static bool Pull(string id)
        {
            var v = Find(id);
            return RunOnMain(() =>
            {
                if (!v.IsShown) return false;
                if (v is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout s) return s.Pull();
                if (v is AbsListView l) { l.Swipe(false); return true; }
                return false;
            });
        }

        /// <summary>Scrolls a grid with a finger (scroll states and Scroll).</summary>
        public static bool Scroll(string id)
        {
            var v = Find<AbsListView>(id);
            return RunOnMain(() => { if (!v.IsShown) return false; v.Swipe(true); return true; });
        }

        /// <summary>The back key: closes an open dialog (if cancelable), else the front activity's OnBackPressed.</summary>
        public static void Back() => RunOnMain(Activity.Back);

        /// <summary>Presses the front dialog's button by its text, or "positive"/"negative"/"neutral".</summary>
        public static bool PressDialogButton(string text)
        {
            return RunOnMain(() =>
            {
                var d = AlertDialog.Showing.LastOrDefault();
                if (d == null) return false;
                int which = text.ToLowerInvariant() switch { "positive" => (int)DialogButtonType.Positive, "negative" => (int)DialogButtonType.Negative, "neutral" => (int)DialogButtonType.Neutral, _ => 0 };
                if (which != 0 && d.Buttons.TryGetValue(which, out var b)) text = b.Text;
                return d.Press(text);
            });
        }

        /// <summary>Taps a notification, or one of its actions by title; reply is typed into the action's text input.</summary>
        public static bool TapNotification(int id, string action = null, string reply = null)
        {
            Notification n;
            lock (NotificationManager.Active) if (!NotificationManager.Active.TryGetValue(id, out n)) return false;
            PendingIntent target = n.ContentIntent;
            Intent fillIn = null;
            if (action != null)
            {
                var a = n.Actions.FirstOrDefault(x => string.Equals(x.Title, action, StringComparison.OrdinalIgnoreCase));
                if (a == null) return false;
                target = a.ActionIntent;
                if (reply != null && a.Inputs.Count > 0) fillIn = RemoteInput.Reply(a.Inputs, reply);
            }
            else if (n.AutoCancel) lock (NotificationManager.Active) NotificationManager.Active.Remove(id);
            if (target == null) return false;
            RunOnMain(() => target.Send(fillIn));
            return true;
        }

        /// <summary>Runs every scheduled job now, as if its time had come.</summary>
        public static void RunJobs() => Android.App.Job.JobScheduler.RunAll();

        /// <summary>Prints what is on screen: the front activity, its visible views, and open dialogs.</summary>
        public static void Dump()
        {
            RunOnMain(() =>
            {
                var top = Activity.Top;
                Print("screen", "activity " + (top?.GetType().Name ?? "none"));
                top?.ContentView?.Dump(1);
                foreach (var d in AlertDialog.Showing) Print("screen", "dialog " + d.Describe());
            });
        }

        internal static void Crash(Exception e)
        {
            lock (Crashes) Crashes.Add(e);
            Console.Error.WriteLine("[crash] " + e);
        }
    }

    /// <summary>
    /// The context of a worker thread (an IntentService's): async continuations go to the pool, an
    /// exception that escapes is recorded as a crash, and open async void methods count as work.
    /// </summary>
    sealed class WorkerContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state)
        {
            Device.BeginWork();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                SetSynchronizationContext(this);
                try { d(state); }
                catch (Exception e) { Device.Crash(e); }
                finally { SetSynchronizationContext(null); Device.EndWork(); }
            });
        }
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        public override void OperationStarted() => Device.BeginWork();
        public override void OperationCompleted() => Device.EndWork();
    }

    /// <summary>A message loop on its own thread, with itself as the thread's SynchronizationContext (so awaits resume on it).</summary>
    sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int pending, asyncOps;
        long lastActivity = Environment.TickCount64;
        public Thread Thread { get; }

        public MainLoop(string name)
        {
            Thread = new Thread(Run) { IsBackground = true, Name = name };
            Thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try { callback(state); }
                catch (Exception e) { Device.Crash(e); }
                finally
                {
                    lastActivity = Environment.TickCount64;
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref pending);
            lastActivity = Environment.TickCount64;
            try { queue.Add((d, state)); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref pending); }
        }

        /// <summary>A HandlerThread's Quit: the loop runs out and its thread ends.</summary>
        public void Quit() => queue.CompleteAdding();

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) d(state);
            else Device.RunOnMain(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        public int AsyncOperations => Volatile.Read(ref asyncOps);
        public override void OperationStarted() => Interlocked.Increment(ref asyncOps);
        public override void OperationCompleted() => Interlocked.Decrement(ref asyncOps);

        public bool WaitIdle(TimeSpan timeout, int quietMs)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (Volatile.Read(ref pending) == 0 && Environment.TickCount64 - lastActivity >= quietMs) return true;
                Thread.Sleep(10);
            }
            return false;
        }
    }

    /// <summary>What the manifest says: the package, component names, and services and receivers by intent filter.</summary>
    static class Components
    {
        internal static string PackageName = "com.wNachrichtenSchwerbehinderungCo_5660707";
        internal static string VersionName;
        static List<Type> types = new List<Type>();

        internal static void Load(Assembly app)
        {
            types = app == null ? new List<Type>() : app.GetTypes().ToList();
            foreach (var dir in new[] { AppContext.BaseDirectory, app == null ? null : System.IO.Path.GetDirectoryName(app.Location) })
            {
                string file = dir == null ? null : System.IO.Path.Combine(dir, "Properties", "AndroidManifest.xml");
                if (file == null || !System.IO.File.Exists(file)) continue;
                var manifest = System.Xml.Linq.XDocument.Load(file).Root;
                PackageName = (string)manifest.Attribute("package") ?? PackageName;
                VersionName = (string)manifest.Attribute((System.Xml.Linq.XNamespace)"http://schemas.android.com/apk/res/android" + "versionName");
                break;
            }
        }

        /// <summary>The Java class name: the Name given in [Activity]/[Service]/[BroadcastReceiver], else, as the Android build names it, "crc64" and a hash of the namespace.</summary>
        internal static string ClassName(Type t)
        {
            string name = t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.GetCustomAttribute<ServiceAttribute>()?.Name
                ?? t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name;
            if (name != null) return name.StartsWith(".") ? PackageName + name : name;
            ulong h = 14695981039346656037;
            foreach (char c in (t.Namespace ?? "") + ":" + t.Assembly.GetName().Name) { h ^= c; h *= 1099511628211; }
            return "crc64" + h.ToString("x16") + "." + t.Name;
        }

        static IEnumerable<Type> Declaring(string action) =>
            types.Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions != null && f.Actions.Contains(action)));

        internal static IEnumerable<Type> ServicesFor(string action) =>
            Declaring(action).Where(t => typeof(Service).IsAssignableFrom(t) && t.GetCustomAttribute<ServiceAttribute>() != null);

        internal static IEnumerable<Type> ReceiversFor(Intent intent)
        {
            var explicitType = intent.ComponentType;
            if (explicitType != null) return typeof(BroadcastReceiver).IsAssignableFrom(explicitType) ? new[] { explicitType } : Array.Empty<Type>();
            if (intent.Action == null) return Array.Empty<Type>();
            return Declaring(intent.Action).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<BroadcastReceiverAttribute>() is BroadcastReceiverAttribute a && a.Enabled);
        }
    }

    /// <summary>The system services behind Context.GetSystemService; radios and sensors come from Device.PeripheralService.</summary>
    static class SystemServices
    {
        static readonly ActivityManager activity = new ActivityManager();
        static readonly Android.OS.PowerManager power = new Android.OS.PowerManager();
        static readonly Android.App.Job.JobScheduler jobs = new Android.App.Job.JobScheduler();

        internal static Java.Lang.Object Get(Context context, string name) => name switch
        {
            Context.ActivityService => activity,
            Context.NotificationService => NotificationManager.Instance,
            Context.PowerService => power,
            Context.JobSchedulerService => jobs,
            Context.LayoutInflaterService => LayoutInflater.From(context),
            _ => Device.PeripheralService(name)
        };
    }
}

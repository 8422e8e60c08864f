// The host's part, standing in for the phone's launcher and touchscreen (not part of the app):
// boots the stand-in device with the app, starts its launcher activity, then reads typed lines
// from stdin as touches and device events. The device prints what a person sees or hears.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Stub;

// With no first argument the app data lives in a fixed folder under the temp path, so it is kept
// from one run to the next.
string dataDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "alvavel-data");
// LOCALE is applied only when it is set and not empty; otherwise the device keeps its own locale.
if (Environment.GetEnvironmentVariable("LOCALE") is { Length: > 0 } locale) Device.Locale = locale;
Device.Boot(dataDir, Assembly.Load("AlvaVel"));
// Every argument after the data folder is a permission granted before launch. A bare name becomes
// android.permission.NAME in upper case, so "camera" gives android.permission.CAMERA; a name with
// a dot is kept as given.
foreach (string granted in args.Skip(1)) Device.Granted.Add(granted.Contains('.') ? granted : "android.permission." + granted.ToUpperInvariant());
Device.Launch(Device.LauncherActivity ?? throw new InvalidOperationException("the app has no [Activity(MainLauncher = true)]"));
// Gives the launcher activity time to settle before the first command is read.
Device.Idle(30);

const string help = "commands: tap <id> | type <id> <text> | pick <id> <n> | seek <id> <n> | pull <id> | scroll <id> | back | button <text> | dump"
    + " | notification <id> [action] [reply] | fix <lat> <lon> [alt] | push <text> | sms <from> <text> | net on|off | wifi on|off"
    + " | grant <permission> | answer yes|no | jobs | broadcast <action> | kill <service> | token | open <webview-id> <url> | wait <seconds> | quit";
// Invariant culture, so "48.2" parses the same whatever LOCALE is set to.
double D(string s) => double.Parse(s, CultureInfo.InvariantCulture);
string line;
while ((line = Console.ReadLine()) != null)
{
    // At most three pieces, so for type and sms the third piece is the rest of the line, spaces
    // included.
    string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    // Blank lines and lines starting with # are skipped, so scripts can carry comments.
    if (w.Length == 0 || w[0].StartsWith("#")) continue;
    // A missing argument throws ArgumentException with the help text, which the catch below
    // prints.
    string Rest(int i) => i < w.Length ? w[i] : throw new ArgumentException(help);
    // Everything after the command word, kept whole, for arguments that may contain spaces.
    string Tail() => line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) is { Length: 2 } t ? t[1] : throw new ArgumentException(help);
    try
    {
        // Commands that report no result count as done.
        bool done = true;
        switch (w[0])
        {
            case "tap": done = Device.Tap(Rest(1)); break;
            case "type": done = Device.Type(Rest(1), w.Length > 2 ? w[2] : ""); break;
            case "pick": done = Device.Pick(Rest(1), int.Parse(Rest(2))); break;
            case "seek": done = Device.Seek(Rest(1), int.Parse(Rest(2))); break;
            case "pull": done = Device.Pull(Rest(1)); break;
            case "scroll": done = Device.Scroll(Rest(1)); break;
            case "back": Device.Back(); break;
            case "button": done = Device.PressDialogButton(Tail()); break;
            case "dump": Device.Dump(); break;
            case "notification":
                // Split into four pieces, so a reply after the action name may contain spaces.
                string[] n = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
                done = Device.TapNotification(int.Parse(Rest(1)), n.Length > 2 ? n[2] : null, n.Length > 3 ? n[3] : null);
                break;
            case "fix":
                string[] f = Tail().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Device.SetLocation(D(f[0]), D(f[1]), f.Length > 2 ? D(f[2]) : null);
                break;
            // The result is discarded, so push never prints "nothing happened".
            case "push": _ = Device.DeliverPush(Tail()); break;
            case "sms": done = Device.ReceiveSms(Rest(1), w.Length > 2 ? w[2] : ""); break;
            // Any word other than "on" turns it off.
            case "net": Device.Internet = Rest(1) == "on"; break;
            case "wifi": Device.WiFi = Rest(1) == "on"; break;
            case "grant":
                string p = Rest(1);
                // Same naming rule as the start-up arguments.
                lock (Device.Granted) Device.Granted.Add(p.Contains('.') ? p : "android.permission." + p.ToUpperInvariant());
                break;
            case "answer": Device.PermissionAnswer = Rest(1) == "yes"; break;
            case "jobs": Device.RunJobs(); break;
            case "broadcast": Device.Broadcast(new Android.Content.Intent(Rest(1))); break;
            case "kill":
                // Matches a Service subclass in the app by its short or full name.
                Type service = Device.App.GetTypes().FirstOrDefault(t => typeof(Android.App.Service).IsAssignableFrom(t) && (t.Name == Rest(1) || t.FullName == Rest(1)))
                    ?? throw new ArgumentException("no service named " + Rest(1));
                done = Device.RunOnMain(() => Android.App.Application.Context.StopService(new Android.Content.Intent(Android.App.Application.Context, service)));
                break;
            case "token": Device.RefreshPushToken(); break;
            case "open": done = Device.Open(Rest(1), Rest(2)); break;
            case "wait": System.Threading.Thread.Sleep(TimeSpan.FromSeconds(D(Rest(1)))); break;
            // Returns at once, so the final Idle below does not run.
            case "quit": case "exit": return;
            // Unknown command: print the help and skip the Idle after the command.
            default: Console.Error.WriteLine(help); continue;
        }
        if (!done) Console.Error.WriteLine("! nothing happened: " + line.Trim());
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException)
    {
        Console.Error.WriteLine("! " + e.Message);
    }
    // Lets the app react to each command before the next line is read.
    Device.Idle(10);
}
// Runs only when the input ends, not after quit or exit.
Device.Idle(10);

// Stand-in for the host: notifications (printed when posted), channels, pending intents and reply inputs; not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Stub;
using Java.Lang;

namespace Android.App
{
    public enum NotificationImportance { Default = 3, High = 4 }
    public enum NotificationPriority { Default = 0, High = 1 }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryAlarm = "alarm";

        internal string Title, Text;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
        internal readonly List<Action> Actions = new List<Action>();

        public class Action : Java.Lang.Object
        {
            internal string Title;
            internal PendingIntent ActionIntent;
            internal readonly List<RemoteInput> Inputs = new List<RemoteInput>();

            public class Builder : Java.Lang.Object
            {
                readonly Action action = new Action();
                public Builder(int icon, string title, PendingIntent intent) { action.Title = title; action.ActionIntent = intent; }
                public Builder AddRemoteInput(RemoteInput input) { action.Inputs.Add(input); return this; }
                public Action Build() => action;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            /// <summary>
            /// The channel id is ignored in this stub. Android 8 and later do not show a
            /// notification whose channel was never created.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// The icon is dropped in this stub. Android's notify rejects a notification that has
            /// no small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool value) { n.AutoCancel = value; return this; }
            public Builder SetOngoing(bool value) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetChannelId(string channelId) => this;
            public Builder SetColor(int color) => this;
            public Builder SetColorized(bool value) => this;
            public Builder SetPriority(int priority) => this;
            public Builder AddAction(Action action) { n.Actions.Add(action); return this; }
            public Notification Build() => n;
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
        public NotificationChannel(string id, ICharSequence name, NotificationImportance importance) { }
        public string Description { get; set; }
        public void EnableLights(bool value) { }
        public void EnableVibration(bool value) { }
    }

    /// <summary>The notification shade: Notify prints "[notification] id | title | text | actions" and keeps it until tapped.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        internal static readonly Dictionary<int, Notification> Active = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => Instance;
        public void Notify(int id, Notification notification) => Post(id, notification);
        public void CreateNotificationChannel(NotificationChannel channel) { }

        internal static void Post(int id, Notification n)
        {
            lock (Active) Active[id] = n;
            Device.Print("notification", id + " | " + n.Title + " | " + n.Text + " | " + string.Join(", ", n.Actions.Select(a => a.Title)));
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x8000000, Immutable = 0x4000000, Mutable = 0x2000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly bool activity;
        readonly Intent intent;
        PendingIntent(bool activity, Intent intent) { this.activity = activity; this.intent = new Intent(intent); }

        /// <summary>
        /// Flags are ignored in this stub. From Android 12 the system throws when neither Immutable
        /// nor Mutable is given.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(true, intent);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(false, intent);

        /// <summary>Performs the intent, with fillIn's extras added (as the system does for an action with a typed reply).</summary>
        internal void Send(Intent fillIn)
        {
            var i = new Intent(intent);
            if (fillIn?.Extras != null) i.PutExtras(fillIn.Extras);
            if (activity) Application.Context.StartActivity(i.AddFlags(ActivityFlags.NewTask));
            else Application.Context.StartService(i);
        }
    }

    public sealed class RemoteInput : Java.Lang.Object
    {
        const string ResultsKey = "android.remoteinput.resultsData";
        internal string ResultKey;

        /// <summary>The typed replies, by result key, that came with the intent; null when there are none.</summary>
        public static Bundle GetResultsFromIntent(Intent intent) => intent?.GetBundleExtra(ResultsKey);

        internal static Intent Reply(IEnumerable<RemoteInput> inputs, string text)
        {
            var results = new Bundle();
            foreach (var input in inputs) results.Put(input.ResultKey, new Java.Lang.String(text));
            return new Intent().PutExtra(ResultsKey, results);
        }

        public class Builder : Java.Lang.Object
        {
            readonly RemoteInput input = new RemoteInput();
            public Builder(string resultKey) { input.ResultKey = resultKey; }
            public Builder SetLabel(string label) => this;
            public RemoteInput Build() => input;
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder();
        public TaskStackBuilder AddParentStack(Class cls) => this;
        public TaskStackBuilder AddNextIntent(Intent intent) => this;
    }
}

// Stand-in for the host: dialogs (printed when shown, buttons pressed through the device); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Stub;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object
    {
        internal static readonly List<AlertDialog> Showing = new List<AlertDialog>();
        internal string Title, Message;
        internal bool Cancelable = true;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        bool showing;

        protected AlertDialog(Context context) { }

        public void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetCancelable(bool value) => Cancelable = value;

        public void Show()
        {
            if (showing) return;
            showing = true;
            lock (Showing) Showing.Add(this);
            Device.Print("dialog", Describe());
        }

        public void Dismiss()
        {
            if (!showing) return;
            showing = false;
            lock (Showing) Showing.Remove(this);
        }

        internal string Describe() => (Title ?? "") + " | " + (Message ?? "") + " | " + string.Join(", ", Buttons.OrderByDescending(b => b.Key).Select(b => b.Value.Text));

        /// <summary>A press on a button, found by its text (case-insensitive): the dialog closes, then the button's handler runs.</summary>
        internal bool Press(string text)
        {
            foreach (var b in Buttons)
                if (string.Equals(b.Value.Text, text, StringComparison.OrdinalIgnoreCase))
                {
                    Dismiss();
                    b.Value.Handler?.Invoke(this, new DialogClickEventArgs(b.Key));
                    return true;
                }
            return false;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetCancelable(bool value) { d.Cancelable = value; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons[(int)DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons[(int)DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons[(int)DialogButtonType.Neutral] = (text, handler); return this; }
            /// <summary>
            /// Returns the same dialog on every call in this stub, unlike Android, which builds a
            /// new one each time.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }
}

namespace Android.Content
{
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

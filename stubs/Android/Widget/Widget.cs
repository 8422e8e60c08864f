// Stand-in for the host: Android.Widget views (text, buttons, switches, images, bars, layouts, toasts); not part of the app.
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Stub;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The duration is ignored here; Android keeps a toast on screen for a short or long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => Device.Print("toast", View.Flat(text, 1000));
    }

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text;
            set
            {
                string before = text;
                text = value ?? "";
                link = null;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
            }
        }
        string link;
        public Java.Lang.ICharSequence TextFormatted
        {
            // The getter gives plain text without the link; Android returns the styled text that
            // was set.
            get => new Java.Lang.String(Text);
            set { Text = value?.ToString(); link = (value as Android.Text.Spanned)?.Link; }
        }
        public string Hint { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public int CurrentTextColor { get; private set; } = Color.Black;
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public void SetTextColor(Color color) => CurrentTextColor = color;

        internal override string Describe() => Text;

        /// <summary>With LinkMovementMethod, a tap on a link opens it in the browser.</summary>
        internal override bool PerformClick()
        {
            if (Enabled && link != null && MovementMethod is Android.Text.Method.LinkMovementMethod)
            {
                Device.Print("activity", Intent.ActionView + " " + link);
                return true;
            }
            return base.PerformClick();
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        internal override string Describe() => Text.Length > 0 ? Text : Hint != null ? "(" + Hint + ")" : "";
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public interface ICheckable { bool Checked { get; set; } }

    public abstract class CompoundButton : Button, ICheckable
    {
        bool isChecked;
        protected CompoundButton(Context context) : base(context) { }
        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (parent as RadioGroup)?.ChildChecked(this as RadioButton, value);
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A tap flips the state first, then reports the click, as Android's performClick does.</summary>
        internal override bool PerformClick()
        {
            if (!Enabled) return false;
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        /// <summary>A radio button only turns on when tapped; tapping a checked one leaves it checked.</summary>
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    /// <summary>Checking one of its radio buttons unchecks the others.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        bool updating;

        internal void ChildChecked(RadioButton button, bool isChecked)
        {
            if (button == null || !isChecked || updating) return;
            updating = true;
            try { foreach (var r in Children.OfType<RadioButton>()) if (r != button) r.Checked = false; }
            finally { updating = false; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        string what;

        internal void InitialImage(int resId) => what = ResourceFiles.Name(resId);

        void Show(string what)
        {
            this.what = what;
            Device.Print("image", IdName + " | " + what);
        }

        public void SetImageResource(int resId) => Show(ResourceFiles.Name(resId) ?? resId.ToString());
        public void SetImageBitmap(Bitmap bitmap) => Show(bitmap == null ? "none" : "bitmap " + bitmap);

        internal override string Describe() => what;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        int progress;
        public ProgressBar(Context context) : base(context) { }
        /// <summary>
        /// Lowering Max does not clamp the current progress here; Android's setMax does.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Progress
        {
            get => progress;
            set => SetProgress(value, false);
        }
        internal virtual void SetProgress(int value, bool fromUser) => progress = Math.Clamp(value, 0, Max);
        internal override string Describe() => progress + "/" + Max;
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void SetProgress(int value, bool fromUser)
        {
            int before = Progress;
            base.SetProgress(value, fromUser);
            if (Progress != before) ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }
}

// Stand-in for the host: Android.Views (the view tree); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Stub;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 0x1000000, OutsideOverlay = 0x2000000, OutsideInset = 0x3000000 }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        internal ViewGroup parent;
        internal View RootView { get { View v = this; while (v.parent != null) v = v.parent; return v; } }
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public float ScaleX { get; set; } = 1f;
        public float ScaleY { get; set; } = 1f;
        public bool ScrollbarFadingEnabled { get; set; } = true;
        public ScrollbarStyles ScrollBarStyle { get; set; }
        internal Color? BackgroundColor { get; private set; }
        internal bool IsShown { get { for (View v = this; v != null; v = v.parent) if (v.Visibility != ViewStates.Visible) return false; return true; } }

        public event EventHandler Click;

        internal virtual bool PerformClick()
        {
            // A disabled view ignores the click here; Android's performClick calls the listener
            // regardless and leaves the enabled check to touch handling.
            if (!Enabled) return false;
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool Post(Action action) { Device.Post(action); return true; }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        /// <summary>
        /// A search for NoId matches any view without an id here; Android's findViewById returns
        /// null for NoId.
        /// </summary>
        internal virtual View FindViewById(int id) => Id == id ? this : null;

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();
        internal IEnumerable<View> Walk() { yield return this; foreach (var c in Children) foreach (var v in c.Walk()) yield return v; }

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        /// <summary>The id's name in Resource.Id, or "-" for a view without one.</summary>
        internal string IdName => Id == NoId ? "-" : ResourceFiles.Name(Id) ?? Id.ToString();
        internal virtual string Describe() => null;

        internal void Dump(int depth)
        {
            if (Visibility == ViewStates.Gone) return;
            string text = Describe();
            string line = new string(' ', depth * 2) + IdName + " " + GetType().Name
                + (text != null ? " \"" + Flat(text, 120) + "\"" : "")
                + (Visibility == ViewStates.Invisible ? " invisible" : "")
                + (Enabled ? "" : " disabled")
                + (this is Android.Widget.ICheckable c ? (c.Checked ? " checked" : " unchecked") : "");
            Device.Print("screen", line);
            if (Visibility == ViewStates.Visible) foreach (var child in Children) child.Dump(depth + 1);
        }

        internal static string Flat(string s, int max)
        {
            s = System.Text.RegularExpressions.Regex.Replace(s ?? "", @"\s+", " ").Trim();
            return s.Length > max ? s.Substring(0, max) + "…" : s;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        internal override IEnumerable<View> Children { get { lock (children) return children.ToList(); } }

        public void AddView(View child)
        {
            if (child.parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            lock (children) children.Add(child);
            child.parent = this;
        }

        public void RemoveView(View child) { lock (children) if (children.Remove(child)) child.parent = null; }

        internal override View FindViewById(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children) { var v = c.FindViewById(id); if (v != null) return v; }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }
}

namespace Android.Util
{
    /// <summary>The attributes a view is inflated with; the inflater applies them itself and passes null.</summary>
    public interface IAttributeSet { }
}

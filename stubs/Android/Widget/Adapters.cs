// Stand-in for the host: adapters and adapter views (grid, spinner); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Stub;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly List<string> items;
        readonly Context context;
        ArrayAdapter(Context context, IEnumerable<string> items) { this.context = context; this.items = items.ToList(); }

        /// <summary>An adapter over a string-array resource (values/arrays.xml).</summary>
        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, context.Resources.GetStringArray(textArrayResId));

        /// <summary>
        /// The drop-down layout is ignored here, as is CreateFromResource's textViewResId;
        /// Android's ArrayAdapter inflates those layouts for its item views.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }
        public override int Count => items.Count;
        public override Java.Lang.Object GetItem(int position) => new Java.Lang.String(items[position]);
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var tv = convertView as TextView ?? new TextView(context);
            tv.Text = items[position];
            return tv;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        internal abstract IAdapter RawAdapter { get; }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        internal int SelectedItemPosition { get; private set; } = -1;

        readonly List<View> itemViews = new List<View>();
        internal override IEnumerable<View> Children => base.Children.Concat(itemViews);
        int layoutGeneration;

        /// <summary>As when Android lays the view out (on the main loop, after the adapter is set): every item's view is asked for.</summary>
        internal void AdapterChanged()
        {
            int gen = ++layoutGeneration;
            Device.Post(() => { if (gen == layoutGeneration) { Layout(); AfterLayout(); } });
        }

        void Layout()
        {
            var adapter = RawAdapter;
            var old = itemViews.ToList();
            itemViews.Clear();
            if (adapter == null) return;
            for (int i = 0; i < adapter.Count; i++)
            {
                var v = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                if (v == null) continue;
                v.parent = this;
                itemViews.Add(v);
            }
        }

        internal virtual void AfterLayout() { }

        internal override View FindViewById(int id)
        {
            if (Id == id) return this;
            // Item views are not searched here; on Android they are the adapter view's children,
            // so findViewById reaches them.
            foreach (var c in base.Children) { var v = c.FindViewById(id); if (v != null) return v; }
            return null;
        }

        internal void Select(int position, bool always)
        {
            if (RawAdapter == null || position < 0 || position >= RawAdapter.Count) return;
            if (position == SelectedItemPosition && !always) return;
            SelectedItemPosition = position;
            var view = position < itemViews.Count ? itemViews[position] : null;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, RawAdapter.GetItemId(position)));
        }

        internal bool ClickItem(int position)
        {
            if (RawAdapter == null || position < 0 || position >= RawAdapter.Count) return false;
            var view = position < itemViews.Count ? itemViews[position] : null;
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, RawAdapter.GetItemId(position)));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adapter;
        protected AdapterView(Context context) : base(context) { }
        public T Adapter
        {
            get => adapter;
            set { adapter = value; AdapterChanged(); }
        }
        internal override IAdapter RawAdapter => adapter;
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context context) : base(context) { }
        public event EventHandler<ScrollEventArgs> Scroll;
        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        /// <summary>A finger moves the list (moved) or pulls at its edge (not moved), then lets go.</summary>
        internal void Swipe(bool moved)
        {
            int count = RawAdapter?.Count ?? 0;
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.TouchScroll));
            // Every item is always reported as visible from position 0; Android reports only the
            // items actually on screen.
            if (moved) Scroll?.Invoke(this, new ScrollEventArgs(this, 0, count, count));
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, ScrollState.Idle));
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount) { View = view; FirstVisibleItem = firstVisibleItem; VisibleItemCount = visibleItemCount; TotalItemCount = totalItemCount; }
            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        public class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState) { View = view; ScrollState = scrollState; }
            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context) { }
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : base(context) { }

        /// <summary>After laying out a new adapter with items, a spinner reports its selection (position 0), as Android does.</summary>
        internal override void AfterLayout() { if (RawAdapter?.Count > 0) Select(0, true); }
        internal override string Describe() => SelectedItemPosition >= 0 && SelectedItemPosition < (RawAdapter?.Count ?? 0) ? RawAdapter.GetItem(SelectedItemPosition)?.ToString() : null;
        internal override IEnumerable<View> Children => Enumerable.Empty<View>();
    }
}

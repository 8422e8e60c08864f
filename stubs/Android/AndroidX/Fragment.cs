// Stand-in for the host: AndroidX fragments (FragmentActivity, Fragment, FragmentManager, transactions); not part of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Stub;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);
        internal override void DispatchResume() => fragments?.ResumeAll();
        internal override void DispatchPause() => fragments?.PauseAll();
        internal override void DispatchDestroy() => fragments?.RemoveAll();
    }

    public class Fragment : Java.Lang.Object
    {
        internal FragmentManager manager;
        internal int containerId;
        internal bool detached, hidden, hiddenChanged, resumed;

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => manager?.Host;
        public Context Context => manager?.Host;
        public View View { get; private set; }
        public FragmentManager FragmentManager => manager;
        public Android.Content.Res.Resources Resources => (Context ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to a context.")).Resources;

        public void StartActivity(Intent intent) => (Context ?? throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to a context.")).StartActivity(intent);

        /// <summary>The result comes back to OnActivityResult when the started activity closes.</summary>
        public void StartActivityForResult(Intent intent, int requestCode) =>
            Android.App.Activity.Start(intent, (result, data) => OnActivityResult(requestCode, result, data));

        public virtual void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data) { }
        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal bool Shown => manager != null && !detached && !hidden && View != null;

        /// <summary>OnCreateView (the view goes into its container), then OnActivityCreated; resumed with a resumed activity.</summary>
        internal void CreateView()
        {
            var container = manager.Container(containerId);
            View = OnCreateView(LayoutInflater.From(Context), container, null);
            if (View != null)
            {
                if (hidden) View.Visibility = ViewStates.Gone;
                container?.AddView(View);
            }
            OnActivityCreated(null);
            if (manager.Host.Resumed) Resume();
        }

        internal void DestroyView()
        {
            Pause();
            (View?.parent as ViewGroup)?.RemoveView(View);
            View = null;
        }

        internal void Resume()
        {
            if (resumed) return;
            resumed = true;
            OnResume();
        }

        internal void Pause()
        {
            if (!resumed) return;
            resumed = false;
            OnPause();
        }

        internal void SetHidden(bool value)
        {
            if (hidden == value) return;
            hidden = value;
            hiddenChanged = !hiddenChanged;
            if (View != null) View.Visibility = value ? ViewStates.Gone : ViewStates.Visible;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Host;
        readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity host) { Host = host; }

        internal ViewGroup Container(int id) =>
            id == 0 ? null : Host.ContentView?.FindViewById(id) as ViewGroup
                ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + id.ToString("x") + " (" + ResourceFiles.Name(id) + ") for fragment");

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// Runs a committed transaction's operations in order; each fragment ends in the state they leave it in, so a
        /// detach and an attach in one transaction keep the view. Afterwards, as AndroidX does, OnHiddenChanged
        /// goes to each fragment whose hidden state changed, and a fragment that came into view is printed.
        /// </summary>
        internal void Execute(FragmentTransaction t)
        {
            var touched = t.Ops.Select(o => o.Fragment).Distinct().ToList();
            var wasShown = touched.ToDictionary(f => f, f => f.Shown);
            foreach (var op in t.Ops) Apply(op);
            foreach (var f in touched)
            {
                if (f.manager == this && f.detached && f.View != null) f.DestroyView();
                if (f.hiddenChanged) { f.hiddenChanged = false; f.OnHiddenChanged(f.hidden); }
                if (f.Shown && !wasShown[f]) Device.Print("fragment", f.GetType().Name);
            }
        }

        void Apply(FragmentTransaction.Op op)
        {
            var f = op.Fragment;
            bool mine = f.manager == this;
            switch (op.Kind)
            {
                case FragmentTransaction.OpKind.Replace:
                    foreach (var old in fragments.Where(o => o.containerId == op.ContainerId && o != f).ToList()) Remove(old);
                    Add(f, op.ContainerId);
                    break;
                case FragmentTransaction.OpKind.Add:
                    if (mine) throw new Java.Lang.IllegalStateException("Fragment already added: " + f.GetType().Name);
                    Add(f, op.ContainerId);
                    break;
                case FragmentTransaction.OpKind.Remove:
                    if (mine) Remove(f);
                    break;
                case FragmentTransaction.OpKind.Detach:
                    if (mine) f.detached = true;
                    break;
                case FragmentTransaction.OpKind.Attach:
                    if (mine && f.detached) { f.detached = false; if (f.View == null) f.CreateView(); }
                    break;
                case FragmentTransaction.OpKind.Hide:
                    if (mine) f.SetHidden(true);
                    break;
                case FragmentTransaction.OpKind.Show:
                    if (mine) f.SetHidden(false);
                    break;
            }
        }

        void Add(Fragment f, int containerId)
        {
            if (f.manager == this) return;
            if (f.manager != null) throw new Java.Lang.IllegalStateException("Fragment " + f.GetType().Name + " is already attached to a FragmentManager.");
            f.manager = this;
            f.containerId = containerId;
            fragments.Add(f);
            f.OnAttach(Host);
            f.OnCreate(null);
            if (!f.detached) f.CreateView();
        }

        void Remove(Fragment f)
        {
            fragments.Remove(f);
            f.DestroyView();
            f.OnDestroy();
            f.OnDetach();
            f.manager = null;
            f.detached = f.hidden = f.hiddenChanged = false;
        }

        internal void ResumeAll() { foreach (var f in fragments.ToList()) if (f.View != null) f.Resume(); }
        internal void PauseAll() { foreach (var f in fragments.ToList()) f.Pause(); }
        internal void RemoveAll() { foreach (var f in fragments.ToList()) Remove(f); }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum OpKind { Add, Replace, Remove, Attach, Detach, Hide, Show }
        internal sealed class Op { public OpKind Kind; public Fragment Fragment; public int ContainerId; }
        internal readonly List<Op> Ops = new List<Op>();
        readonly FragmentManager manager;
        bool committed;
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        FragmentTransaction Do(OpKind kind, Fragment f, int container = 0)
        {
            Ops.Add(new Op { Kind = kind, Fragment = f ?? throw new Java.Lang.IllegalArgumentException("Cannot " + kind.ToString().ToLowerInvariant() + " a null fragment"), ContainerId = container });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Do(OpKind.Add, fragment, containerViewId);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do(OpKind.Replace, fragment, containerViewId);
        public FragmentTransaction Remove(Fragment fragment) => Do(OpKind.Remove, fragment);
        public FragmentTransaction Attach(Fragment fragment) => Do(OpKind.Attach, fragment);
        public FragmentTransaction Detach(Fragment fragment) => Do(OpKind.Detach, fragment);
        public FragmentTransaction Hide(Fragment fragment) => Do(OpKind.Hide, fragment);
        public FragmentTransaction Show(Fragment fragment) => Do(OpKind.Show, fragment);

        /// <summary>The transaction runs later on the main loop, as Android schedules it.</summary>
        public int Commit()
        {
            if (committed) throw new Java.Lang.IllegalStateException("commit already called");
            committed = true;
            Device.Post(() => manager.Execute(this));
            // Always 0 in this stub. AndroidX returns a negative number when the transaction was
            // not added to the back stack.
            return 0;
        }

        public int CommitAllowingStateLoss() => Commit();
    }
}

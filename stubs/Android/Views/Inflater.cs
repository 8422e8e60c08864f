// Stand-in for the host: LayoutInflater, building view trees from the app's Resources/layout/*.xml; not part of the app.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Stub;
using Android.Widget;

namespace Android.Views
{
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly ConcurrentDictionary<string, XDocument> files = new ConcurrentDictionary<string, XDocument>();
        static readonly ConcurrentDictionary<string, Type> types = new ConcurrentDictionary<string, Type>();

        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        internal static LayoutInflater From(Context context) => new LayoutInflater(context ?? Android.App.Application.Context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string file = ResourceFiles.LayoutFile(resource);
            if (file == null || !File.Exists(file))
                throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x") + (file != null ? " (" + file + " missing)" : ""));
            var view = Build(files.GetOrAdd(file, XDocument.Load).Root);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        View Build(XElement e)
        {
            var type = types.GetOrAdd(e.Name.LocalName, Resolve);
            var view = type.GetConstructor(new[] { typeof(Context) }) != null
                ? (View)Activator.CreateInstance(type, context)
                : (View)Activator.CreateInstance(type, context, null);
            Apply(view, e);
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Build(child));
            return view;
        }

        /// <summary>
        /// The element names the class: a bare name is a framework widget (Android.Widget, .Views, .Webkit);
        /// a Java name is matched case-insensitively against the stand-in's types (com.google.android.gms.ads.AdView
        /// is Android.Gms.Ads.AdView). Anything else becomes a plain ViewGroup.
        /// </summary>
        static Type Resolve(string name)
        {
            var candidates = name.Contains('.')
                ? new[] { name, name.StartsWith("com.google.android.") ? "android." + name.Substring(19) : name }
                : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
            foreach (var asm in new[] { typeof(LayoutInflater).Assembly, Device.App }.Where(a => a != null))
                foreach (var t in asm.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract))
                    if (candidates.Any(c => string.Equals(c, t.FullName, StringComparison.OrdinalIgnoreCase)))
                        return t;
            // An unknown element becomes a plain ViewGroup here; Android's inflater throws an
            // InflateException for a class it cannot find.
            return typeof(ViewGroup);
        }

        static int Dimension(string v)
        {
            switch (v)
            {
                case null: case "wrap_content": return ViewGroup.LayoutParams.WrapContent;
                case "match_parent": case "fill_parent": return ViewGroup.LayoutParams.MatchParent;
            }
            var m = System.Text.RegularExpressions.Regex.Match(v, @"^(-?[\d.]+)(dp|dip|sp|px)?$");
            if (!m.Success) return ViewGroup.LayoutParams.WrapContent;
            float n = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            // sp is scaled by Density alone, like dp; Android scales sp by the user's font scale
            // as well.
            return (int)Math.Round(m.Groups[2].Value == "px" ? n : n * Device.Density);
        }

        static int Ref(string value, string kind) =>
            value != null && value.StartsWith("@") ? ResourceFiles.Id(kind, value.Substring(value.IndexOf('/') + 1)) : 0;

        /// <summary>Reads the attributes the stand-in acts on: id, size, visibility, text, hint, checked, max, src.</summary>
        static void Apply(View view, XElement e)
        {
            string Attr(string name) => (string)e.Attribute(A + name);
            int id = Ref(Attr("id"), "Id");
            if (id != 0) view.Id = id;
            view.LayoutParameters = new ViewGroup.MarginLayoutParams(Dimension(Attr("layout_width")), Dimension(Attr("layout_height")));
            switch (Attr("visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (Attr("enabled") == "false") view.Enabled = false;
            if (view is TextView tv)
            {
                if (Attr("text") is string text) tv.Text = ResourceFiles.Resolve(text);
                if (Attr("hint") is string hint) tv.Hint = ResourceFiles.Resolve(hint);
            }
            if (view is CompoundButton cb && Attr("checked") == "true") cb.Checked = true;
            if (view is ProgressBar pb)
            {
                if (int.TryParse(Attr("max"), out int max)) pb.Max = max;
                if (int.TryParse(Attr("progress"), out int progress)) pb.Progress = progress;
            }
            if (view is ImageView iv && Ref(Attr("src"), "Drawable") is int src && src != 0) iv.InitialImage(src);
        }
    }
}

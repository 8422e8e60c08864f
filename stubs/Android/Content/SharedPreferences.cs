// Stand-in for the host: shared preferences, one XML file per name in the device's data folder (as Android keeps them); not part of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Stub;

namespace Android.Content
{
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        Dictionary<string, string> values;
        DateTime stamp;

        SharedPreferences(string path) { this.path = path; }

        internal static SharedPreferences Get(string name)
        {
            string path = Path.Combine(Device.DataDir, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var p)) open[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        internal static void Forget() { lock (open) open.Clear(); }

        /// <summary>The values, read again when the file changed (another process wrote it).</summary>
        Dictionary<string, string> Values
        {
            get
            {
                var t = File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
                if (values == null || t != stamp)
                {
                    values = File.Exists(path)
                        ? XDocument.Load(path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                        : new Dictionary<string, string>();
                    stamp = t;
                }
                return values;
            }
        }

        void Save(Dictionary<string, string> map)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            new XDocument(new XElement("map", map.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value)))).Save(tmp);
            File.Move(tmp, path, true);
            values = map;
            stamp = File.GetLastWriteTimeUtc(path);
        }

        public string GetString(string key, string defValue) { lock (this) return Values.TryGetValue(key, out var v) ? v : defValue; }
        public IDictionary<string, object> All { get { lock (this) return Values.ToDictionary(kv => kv.Key, kv => (object)kv.Value); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<(string Key, string Value)> changes = new List<(string, string)>();
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }

            public ISharedPreferencesEditor PutString(string key, string value) { lock (changes) changes.Add((key, value)); return this; }
            public ISharedPreferencesEditor Remove(string key) => PutString(key, null);

            public bool Commit()
            {
                lock (prefs)
                {
                    var map = new Dictionary<string, string>(prefs.Values);
                    lock (changes)
                        foreach (var (key, value) in changes)
                            if (value == null) map.Remove(key); else map[key] = value;
                    prefs.Save(map);
                }
                return true;
            }

            /// <summary>
            /// Android's Apply writes to disk in the background; here it commits at once.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

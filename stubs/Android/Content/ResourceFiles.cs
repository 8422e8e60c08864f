// Stand-in for the host: the app's resources, read from Resources/ beside the app and its AlvaVel.Resource class; not part of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Stub
{
    static class ResourceFiles
    {
        static Dictionary<int, (string Kind, string Name)> ids;
        static Dictionary<string, string> strings;
        static Dictionary<string, string[]> arrays;

        static Dictionary<int, (string Kind, string Name)> Ids
        {
            get
            {
                if (ids != null) return ids;
                var map = new Dictionary<int, (string, string)>();
                var res = Device.App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.Namespace == "AlvaVel")
                          ?? Device.App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null);
                if (res != null)
                    foreach (var kind in res.GetNestedTypes())
                        foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                        {
                            int v = (int)f.GetValue(null);
                            if (!map.ContainsKey(v)) map[v] = (kind.Name, f.Name);
                        }
                return ids = map;
            }
        }

        internal static void Forget() { ids = null; strings = null; arrays = null; }

        internal static string Name(int id) => Ids.TryGetValue(id, out var e) ? e.Name : null;
        internal static string Kind(int id) => Ids.TryGetValue(id, out var e) ? e.Kind : null;

        internal static int Id(string kind, string name)
        {
            foreach (var kv in Ids)
                if (kv.Value.Name == name && string.Equals(kv.Value.Kind, kind, StringComparison.OrdinalIgnoreCase)) return kv.Key;
            return 0;
        }

        internal static int IdIgnoreCase(string name)
        {
            foreach (var kv in Ids)
                if (kv.Value.Kind == "Id" && string.Equals(kv.Value.Name, name, StringComparison.OrdinalIgnoreCase)) return kv.Key;
            return 0;
        }

        /// <summary>The folder that holds layout/, values/ and drawable/.</summary>
        internal static string Folder
        {
            get
            {
                foreach (var dir in new[] { AppContext.BaseDirectory, Device.App == null ? null : Path.GetDirectoryName(Device.App.Location) })
                    if (dir != null && Directory.Exists(Path.Combine(dir, "Resources"))) return Path.Combine(dir, "Resources");
                return Path.Combine(AppContext.BaseDirectory, "Resources");
            }
        }

        internal static string LayoutFile(int id)
        {
            string name = Name(id);
            return name == null ? null : Path.Combine(Folder, "layout", name + ".xml");
        }

        static IEnumerable<XElement> Values(string file)
        {
            // Only values/ is read, so the device locale selects no values-xx strings, unlike
            // Android.
            string dir = Path.Combine(Folder, "values");
            if (!Directory.Exists(dir)) return Enumerable.Empty<XElement>();
            var files = Directory.GetFiles(dir, "*.xml").OrderBy(f => Path.GetFileName(f) == file ? 0 : 1);
            return files.SelectMany(f => { try { return XDocument.Load(f).Root.Elements(); } catch (Exception) { return Enumerable.Empty<XElement>(); } });
        }

        internal static string StringByName(string name)
        {
            if (strings == null)
            {
                var map = new Dictionary<string, string>();
                foreach (var e in Values("strings.xml").Where(e => e.Name.LocalName == "string"))
                    map.TryAdd((string)e.Attribute("name"), Unescape(e.Value));
                strings = map;
            }
            return strings.TryGetValue(name, out var s) ? s : null;
        }

        internal static string[] ArrayByName(string name)
        {
            if (arrays == null)
            {
                var map = new Dictionary<string, string[]>();
                foreach (var e in Values("arrays.xml").Where(e => e.Name.LocalName == "string-array" || e.Name.LocalName == "array"))
                    map.TryAdd((string)e.Attribute("name"), e.Elements("item").Select(i => Resolve(Unescape(i.Value))).ToArray());
                arrays = map;
            }
            return arrays.TryGetValue(name, out var a) ? a : null;
        }

        internal static string String(int id) => Kind(id) == "String" ? StringByName(Name(id)) : null;
        internal static string[] Array(int id) => Kind(id) == "Array" ? ArrayByName(Name(id)) : null;

        /// <summary>A literal, or the text an "@string/name" reference names.</summary>
        internal static string Resolve(string value)
        {
            if (value != null && value.StartsWith("@string/")) return StringByName(value.Substring(8)) ?? value;
            return value;
        }

        static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Trim('"');
    }
}

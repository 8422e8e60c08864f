// Stand-in for the host: the Java.Util types the app calls (locales, enumerations); not part of the app.
using System.Collections;
using System.Collections.Generic;
using Android.Stub;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        /// <summary>The device's locale (Device.Locale, e.g. "de-DE").</summary>
        public static Locale Default
        {
            get
            {
                var parts = (Device.Locale ?? "").Split('-', '_');
                return new Locale(parts[0], parts.Length > 1 ? parts[1] : "");
            }
        }

        public string Language { get; }
        public string Country { get; }
        public string ToLanguageTag() => Country.Length == 0 ? Language : Language + "-" + Country;
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }

    public interface IEnumeration : Android.Runtime.IJavaObject
    {
        bool HasMoreElements { get; }
        Java.Lang.Object NextElement();
    }

    sealed class Enumeration : Java.Lang.Object, IEnumeration
    {
        readonly Queue<Java.Lang.Object> items;
        public Enumeration(IEnumerable<Java.Lang.Object> items) { this.items = new Queue<Java.Lang.Object>(items); }
        public bool HasMoreElements => items.Count > 0;
        /// <summary>
        /// Past the end this throws InvalidOperationException, where Java throws
        /// NoSuchElementException.
        /// </summary>
        public Java.Lang.Object NextElement() => items.Dequeue();
    }

    public class ArrayList : Java.Lang.Object, IEnumerable
    {
        readonly List<Java.Lang.Object> items = new List<Java.Lang.Object>();
        public bool Add(Java.Lang.Object item) { items.Add(item); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public static class Collections
    {
        public static ArrayList List(IEnumeration e)
        {
            var list = new ArrayList();
            while (e.HasMoreElements) list.Add(e.NextElement());
            return list;
        }
    }
}

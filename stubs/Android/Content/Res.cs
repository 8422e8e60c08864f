// Stand-in for the host: Android.Content.Res (the app's string resources, screen metrics, configuration); not part of the app.
using Android.Stub;
using Android.Util;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>
        /// Unlike Android's system resources, this also resolves the app's own strings.
        /// </summary>
        internal static readonly Resources System = new Resources();

        public string GetString(int id) => ResourceFiles.String(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        internal string[] GetStringArray(int id) => ResourceFiles.Array(id) ?? throw new NotFoundException("Array resource ID #0x" + id.ToString("x"));
        public DisplayMetrics DisplayMetrics => new DisplayMetrics { WidthPixels = Device.ScreenWidth, HeightPixels = Device.ScreenHeight };

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public class Configuration : Java.Lang.Object { }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

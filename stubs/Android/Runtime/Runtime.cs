// Stand-in for the host: the Java object interface, Android.Util.Log, the manifest permission names and framework resource ids; not part of the app.
using System;

namespace Android.Runtime
{
    /// <summary>What every Java object of the bindings is: a handle to the object on the Java side.</summary>
    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }
}

namespace Android.Util
{
    /// <summary>The system log: not something a person sees; written to stderr when ANDROID_LOG is set.</summary>
    public static class Log
    {
        static readonly bool show = Environment.GetEnvironmentVariable("ANDROID_LOG") != null;
        static int Write(char level, string tag, string msg)
        {
            if (show) Console.Error.WriteLine(level + "/" + tag + ": " + msg);
            return 0;
        }
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string SendSms = "android.permission.SEND_SMS";
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string BindJobService = "android.permission.BIND_JOB_SERVICE";
        }
    }

    /// <summary>Framework resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public static class Color
        {
            public const int HoloBlueLight = 0x01060012;
            public const int HoloBlueDark = 0x01060013;
        }
    }
}

// Stand-in for the host: the device that the app runs on (not part of the app).
// Device state that a run or a test sets, and one printed line for each thing a person
// sees or hears. Other parts of the stand-in add to this partial class in their own files.
using System;
using System.Collections.Generic;

namespace Android.Stub
{
    public static partial class Device
    {
        /// <summary>Every line the device printed since boot, in order ("[kind] text").</summary>
        public static readonly List<string> Output = new List<string>();
        public static string DataDir { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "alvavel-device");

        /// <summary>Prints what a person sees or hears, as one line, and keeps it.</summary>
        public static void Print(string kind, string text)
        {
            string line = "[" + kind + "] " + text.Replace("\r\n", " ").Replace('\n', ' ');
            lock (Output) Output.Add(line);
            Console.WriteLine(line);
        }
    }
}

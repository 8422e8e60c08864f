// Stand-in for the host: Google Play services tasks and the await helper of the bindings; not part of the app.
using System;
using System.Runtime.CompilerServices;

namespace Android.Gms.Tasks
{
    /// <summary>A Play services task; finished, or finishing on the pool.</summary>
    public class Task : Java.Lang.Object
    {
        internal readonly System.Threading.Tasks.Task<Java.Lang.Object> Inner;
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> inner) { Inner = inner; }
        internal static Task FromResult(Java.Lang.Object result) => new Task(System.Threading.Tasks.Task.FromResult(result));
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Inner.GetAwaiter();
    }
}

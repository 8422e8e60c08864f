// Stand-in for the host: Java.Lang types as the Android bindings expose them (not part of the app).
using System;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        static long next;
        readonly IntPtr handle = new IntPtr(System.Threading.Interlocked.Increment(ref next));
        public IntPtr Handle => handle;
        /// <summary>
        /// Releases nothing; in the bindings Dispose frees the Java peer and Handle becomes zero.
        /// </summary>
        public virtual void Dispose() { }
        public Class Class => Class.FromType(GetType());
    }

    public interface ICharSequence : Android.Runtime.IJavaObject { }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public override string ToString() => value;
    }

    public sealed class Class : Object
    {
        internal Type Type { get; }
        Class(Type type) { Type = type; }
        public static Class FromType(Type type) => new Class(type);
        public string Name => Android.Stub.Components.ClassName(Type);
        public Class[] GetClasses() => Array.ConvertAll(Type.GetNestedTypes(), FromType);
        /// <summary>The stand-in's classes carry no resources: null, as Java answers for a missing one.</summary>
        public Java.Net.URL GetResource(string name) => null;
        public override string ToString() => "class " + Name;
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class NullPointerException : RuntimeException
    {
        public NullPointerException(string message) : base(message) { }
    }
}

// Stand-in for the host: the Java.IO exceptions that the Java.Net stand-ins throw; not part of the app.
namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}

// Stand-in for the Java classes that Xamarin.Android binds and the project names (Java.Lang, Java.IO),
// and for Android.Runtime.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        protected Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public interface ICharSequence { }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null, System.Exception cause = null) : base(message, cause) { }
    }

    public class Exception : Throwable { public Exception(string message = null, System.Exception cause = null) : base(message, cause) { } }
    public class RuntimeException : Exception { public RuntimeException(string message = null, System.Exception cause = null) : base(message, cause) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message = null) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message = null) : base(message) { } }

    public static class Math { }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Has no setter, so it is always null in this stub, unlike Java's File, which gives the
        /// file's absolute path.
        /// </summary>
        public string AbsolutePath { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

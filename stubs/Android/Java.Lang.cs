// Stand-in for the Android host: the Java.Lang types the Android parts call.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Base of every Java-side object; here there is no Java peer, so disposing only marks it.
    /// </summary>
    public class Object : IJavaObject, IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
        string ToString();
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}

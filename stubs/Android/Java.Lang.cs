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

    /// <summary>
    /// A Java string, boxed for Java collections.
    /// </summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public sealed class Float : Object
    {
        private readonly float _value;

        public Float(float value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public interface ICharSequence
    {
        string ToString();
    }

    public static class JavaSystem
    {
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// A monotonic clock in nanoseconds.
        /// </summary>
        public static long NanoTime()
        {
            return (long)(Clock.ElapsedTicks * (1e9 / System.Diagnostics.Stopwatch.Frequency));
        }

        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}

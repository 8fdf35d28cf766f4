// Stand-in for the Android host: the Android.Content.Res types the Android parts call. Raw
// resources are the files under the app's Resources/raw folder, found by their Resource.Raw ids.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;

        public float FontScale { get; set; } = 1f;
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public Configuration Configuration { get; } = new Configuration();

        /// <summary>
        /// The device carries no compiled string table, so every id is unknown, as a missing
        /// resource is on Android.
        /// </summary>
        public string GetString(int id)
        {
            throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        /// <summary>
        /// Opens Resources/raw/NAME.* in the app's folder, NAME being the Resource.Raw constant
        /// of the application's resource class (its [assembly: ResourceDesigner]) that has this id.
        /// </summary>
        public AssetFileDescriptor OpenRawResourceFd(int id)
        {
            var name = FindRawResourceName(id);
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", "raw");
            var path = name == null || !Directory.Exists(folder)
                ? null
                : Directory.EnumerateFiles(folder, name + ".*").FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == name);
            if (path == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return new AssetFileDescriptor(path);
        }

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
        }

        private static string FindRawResourceName(int id)
        {
            var designer = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .Select(a => new { Assembly = a, Attribute = a.GetCustomAttribute<ResourceDesignerAttribute>() })
                .FirstOrDefault(d => d.Attribute != null && d.Attribute.IsApplication);
            var rawClass = designer?.Assembly.GetType(designer.Attribute.FullName + "+Raw");
            return rawClass?.GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.IsLiteral && f.FieldType == typeof(int) && (int)f.GetRawConstantValue() == id)?.Name;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// The device's theme defines no attributes the app can resolve.
        /// </summary>
        public class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A whole raw resource file.
    /// </summary>
    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
            Length = new FileInfo(path).Length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public long StartOffset => 0;

        public long Length { get; }

        public Stream CreateInputStream()
        {
            return File.OpenRead(FileDescriptor.FilePath);
        }
    }
}

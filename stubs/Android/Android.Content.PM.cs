// Stand-in for the Android host: the Android.Content.PM types the Android parts call.
using System;
using Android.StandIn;

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo { PackageName = packageName, VersionName = Host.VersionName, VersionCode = Host.VersionCode };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>
        /// The label written in the app's manifest (a literal, not a resource).
        /// </summary>
        public Java.Lang.ICharSequence NonLocalizedLabel => new Java.Lang.String(Android.StandIn.Host.ApplicationLabel);
    }
}

// Stand-in for the Android host: the settings the host gives the device, and what it shows.
using System.Collections.Generic;
using System.IO;
using Android.App;

namespace Android.StandIn
{
    public static class Host
    {
        /// <summary>
        /// The one folder every app file lives under (personal, external and public dirs); the
        /// host sets it from its --data option before starting the app.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "welrazo-android-data");

        public static string PackageName { get; set; } = "com.welrazo";

        public static string VersionName { get; set; } = "1.0";

        public static int VersionCode { get; set; } = 1;

        /// <summary>
        /// Dialogs on screen, oldest first; the host taps their buttons through
        /// AlertDialog.GetButton.
        /// </summary>
        public static List<Dialog> ShownDialogs { get; } = new List<Dialog>();

        internal static string GetDataPath(params string[] parts)
        {
            var path = Path.Combine(DataFolder, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }
    }
}

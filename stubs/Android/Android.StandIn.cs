// Stand-in for the Android host: the settings the host gives the device, and what it shows.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    public static class Host
    {
        private static DocumentRequest _pendingDocumentRequest;

        private static string _dataFolder = Path.Combine(Path.GetTempPath(), "welrazo-android-data");

        /// <summary>
        /// The one folder every app file lives under (personal, external and public dirs); the
        /// host sets it from its --data option before starting the app. Setting it makes it the
        /// process's home (HOME, with its Documents folder, which .NET gives as the Personal
        /// folder) and puts the temp folder (TMPDIR) in its cache dir, as Xamarin.Android maps
        /// Personal to the app's files dir and the temp path to its cache dir.
        /// </summary>
        public static string DataFolder
        {
            get => _dataFolder;
            set
            {
                _dataFolder = Path.GetFullPath(value);
                Directory.CreateDirectory(Path.Combine(_dataFolder, "Documents"));
                Directory.CreateDirectory(Path.Combine(_dataFolder, "cache"));
                Environment.SetEnvironmentVariable("HOME", _dataFolder);
                Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(_dataFolder, "cache") + Path.DirectorySeparatorChar);
            }
        }

        public static string PackageName { get; set; } = "com.welrazo";

        /// <summary>
        /// The app's plain-text label, as its launcher activity names it.
        /// </summary>
        public static string ApplicationLabel { get; set; } = "Welrazo";

        public static string VersionName { get; set; } = "1.0";

        public static int VersionCode { get; set; } = 1;

        /// <summary>
        /// Dialogs on screen, oldest first; the host taps their buttons through
        /// AlertDialog.GetButton.
        /// </summary>
        public static List<Dialog> ShownDialogs { get; } = new List<Dialog>();

        /// <summary>
        /// Notifications shown, by id; the host taps one through its ContentIntent or an action's
        /// ActionIntent (PendingIntent.Send).
        /// </summary>
        public static Dictionary<int, Notification> ShownNotifications { get; } = new Dictionary<int, Notification>();

        /// <summary>
        /// The WAV files the AudioTracks of this run write, oldest first.
        /// </summary>
        public static List<string> AudioTrackFiles { get; } = new List<string>();

        /// <summary>
        /// The document-picking intent (open a document, or a document tree) waiting for the
        /// host's answer, or null.
        /// </summary>
        public static Intent PendingDocumentRequest => _pendingDocumentRequest?.Intent;

        /// <summary>
        /// Answers the pending document request with the path of a file (or of a folder, for a
        /// tree), or with null as the user backing out; the activity that asked gets it through
        /// OnActivityResult on the main thread.
        /// </summary>
        public static void AnswerDocumentRequest(string path)
        {
            DocumentRequest request;
            lock (ShownDialogs)
            {
                request = _pendingDocumentRequest;
                _pendingDocumentRequest = null;
            }
            if (request == null)
            {
                return;
            }
            if (path == null)
            {
                request.Activity.DeliverActivityResult(request.RequestCode, Result.Canceled, null);
                return;
            }
            var data = new Intent();
            data.SetData(Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(path))));
            request.Activity.DeliverActivityResult(request.RequestCode, Result.Ok, data);
        }

        /// <summary>
        /// A new request replaces one still waiting, which is then cancelled.
        /// </summary>
        internal static void RequestDocument(Activity activity, Intent intent, int requestCode)
        {
            DocumentRequest previous;
            lock (ShownDialogs)
            {
                previous = _pendingDocumentRequest;
                _pendingDocumentRequest = new DocumentRequest { Activity = activity, Intent = intent, RequestCode = requestCode };
            }
            previous?.Activity.DeliverActivityResult(previous.RequestCode, Result.Canceled, null);
            Console.WriteLine((intent.Action == Intent.ActionOpenDocumentTree ? "[pick folder] " : "[pick file] ") + intent);
        }

        internal static string GetDataPath(params string[] parts)
        {
            var path = Path.Combine(DataFolder, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return path;
        }

        private sealed class DocumentRequest
        {
            public Activity Activity { get; set; }

            public Intent Intent { get; set; }

            public int RequestCode { get; set; }
        }
    }
}

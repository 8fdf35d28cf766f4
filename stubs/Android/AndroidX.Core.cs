// Stand-in for the Android host: the AndroidX.Core types the Android parts call. Every
// permission is granted, as on a device where the user has allowed them.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // No permission dialog is shown here; the result is still posted to the main loop, so
            // it arrives after RequestPermissions returns.
            var grantResults = permissions.Select(p => Permission.Granted).ToArray();
            new Handler(Looper.MainLooper).Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, grantResults));
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat();
        }

        public void Notify(int id, Notification notification)
        {
            NotificationManager.Shared.Notify(id, notification);
        }
    }

    public static class ShareCompat
    {
        public sealed class IntentBuilder : Java.Lang.Object
        {
            private readonly List<Android.Net.Uri> _streams = new List<Android.Net.Uri>();
            private string _type;
            private string _subject;

            private IntentBuilder()
            {
            }

            public static IntentBuilder From(Activity launchingActivity)
            {
                return new IntentBuilder();
            }

            public Intent Intent
            {
                get
                {
                    var intent = new Intent(_streams.Count > 1 ? "android.intent.action.SEND_MULTIPLE" : Intent.ActionSend);
                    intent.SetType(_type);
                    if (_subject != null)
                    {
                        intent.PutExtra(Intent.ExtraSubject, _subject);
                    }
                    if (_streams.Count > 0)
                    {
                        intent.PutExtra(Intent.ExtraStream, _streams.Count > 1 ? (object)_streams.ToList() : _streams[0]);
                    }
                    return intent;
                }
            }

            public IntentBuilder SetType(string mimeType)
            {
                _type = mimeType;
                return this;
            }

            public IntentBuilder SetSubject(string subject)
            {
                _subject = subject;
                return this;
            }

            public IntentBuilder SetStream(Android.Net.Uri streamUri)
            {
                _streams.Clear();
                _streams.Add(streamUri);
                return this;
            }

            public IntentBuilder AddStream(Android.Net.Uri streamUri)
            {
                _streams.Add(streamUri);
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// content://authority/root/absolute/path, as a provider whose root path covers the
        /// whole file system names it.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/root" + System.Uri.EscapeUriString(file.AbsolutePath));
        }
    }
}

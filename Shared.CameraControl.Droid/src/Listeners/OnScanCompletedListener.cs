/*
 * Receives the media scanner's completion callback and broadcasts the scanned file as a new video,
 * using the context given at construction.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Java.Lang;

namespace Shared.CameraControl.Droid.Listeners
{
    public class OnScanCompletedListener : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener
    {
        private Context _context;

        public Android.Net.Uri TargetFileUri { get; set; }

        public OnScanCompletedListener(Context context)
        {
            this._context = context;
        }

        public void OnScanCompleted(string path, Uri uri)
        {
            // Falls back to TargetFileUri when the scanner reports no URI.
            _context.SendBroadcast(new Intent("android.hardware.action.NEW_VIDEO", uri ?? this.TargetFileUri));
        }
    }
}

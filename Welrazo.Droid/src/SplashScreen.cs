/*
 * Launcher activity shown with the splash theme that forwards straight to FormsActivity. Its
 * intent filters also make it the target of VIEW intents for ctp and ctm content by MIME type or
 * file path, for the custom welrazo scheme and for links on one https host. It registers a logger
 * for unhandled exceptions. NoHistory keeps it off the back stack, so Back from FormsActivity does
 * not return here.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Welrazo.ExceptionsReporting;

namespace Welrazo.Droid
{
    // Exported so the launcher and other apps can deliver the intents below.
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataMimeTypes = new[] { "application/octet-stream", "application/ctp", "application/ctm" })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataSchemes = new[] { "file", "content", "https", "http" }, DataMimeType = "*/*", DataPathPatterns = new[] { ".*\\\\.ctp", ".*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctp", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctp", ".*\\\\.ctm", ".*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctm", ".*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\..*\\\\.ctm" }, DataHost = "*")]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataSchemes = new[] { "welrazo" })]
    [IntentFilter(new[] { Android.Content.Intent.ActionView }, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "links.example")]
    public class SplashScreen : Activity
    {
        #region Protected methods
        // Each creation subscribes the crash logger again. With data, such as an opened file or
        // link, FormsActivity starts as the root of a fresh task and receives the URI; a plain
        // launch sets no flags.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Intent formsIntent = new Intent(this, typeof(FormsActivity));
            if (Intent.Data != null)
            {
                formsIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
                formsIntent.SetData(Intent.Data);
            }

            this.StartActivity(formsIntent);
        }
        #endregion

        #region Private methods
        // Only Exception objects are logged, fire-and-forget.
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e?.ExceptionObject is Exception exception)
            {
                exception.LogException("Crash").ConfigureAwait(false);
            }
        }
        #endregion
    }
}

/*
 * Hosts the Xamarin.Forms application in a single-task Android activity and forwards platform
 * callbacks to subscribers. On creation it publishes itself through ThisActivity and
 * ContextHolder. It also starts reading any launch URI in the background and passes that unawaited
 * task to the App constructor. Activity results, permission results, orientation changes and key
 * presses are re-raised as events after the base class handles them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Welrazo.Droid.Analytics;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Com.Appsflyer;
using DroidContextHolder;
using DroidContextHolder.OnActivityResultPropagation;
using DroidContextHolder.OnConfigurationChangedPropagation;
using DroidContextHolder.OnRequestPermissionsResultPropagation;
using Java.Net;
using Shared.PlatformComponents.Droid.HardwareKeyboardManager.ActivityEventsPropagator;
using Environment = Android.OS.Environment;

namespace Welrazo.Droid
{
    [Activity(Label = "Welrazo",
        Exported = true,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        LaunchMode = LaunchMode.SingleTask)]
    public class FormsActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity,
        IOnActivityResultEventPropagator, IOnRequestPermissionsResultEventPropagator,
        IOnConfigurationChangedResultEventPropagator, IOnActivityKeyEventsPropagator
    {
        /// <summary>
        /// Set in OnCreate and OnResume and cleared in OnPause and OnStop, so readers get null
        /// while the activity is not in the foreground.
        /// </summary>
        public static Activity ThisActivity;

        public event EventHandler<ActivityResultEventArgs> OnActivityResultOccurred;
        public event EventHandler<RequestPermissionsResultEventArgs> OnRequestPermissionsResultOccurred;
        public event EventHandler<ConfigurationChangedEventArgs> OnConfigurationChangedOccurred;
        /// <summary>
        /// Raised for every key press before the D-pad filter in OnKeyDown, so subscribers also see
        /// the D-pad keys that the activity consumes.
        /// </summary>
        public event EventHandler<Keycode> OnKeyPressed;
        public event EventHandler<Keycode> OnKeyUnpressed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Both layout resources are assigned before base.OnCreate, which builds the app-compat
            // toolbar and tabs from them.
            ToolbarResource = Resource.Layout.Toolbar;
            TabLayoutResource = Resource.Layout.Tabs;

            // Set before base.OnCreate and before App is constructed, so code that runs during
            // startup can already reach the activity.
            ThisActivity = this;
            ContextHolder.FormsContext = this;
            Task<AppLaunchParameter> readerUriTask = null;
            if (Intent.Data != null)
            {
                // Runs on the thread pool while Forms initialises. App receives the task, not its
                // result, and gets null when the activity was not launched by a URI.
                readerUriTask = ReadUriContents(Intent.Data);
            }

            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App(readerUriTask));
            TrySetNormalFontSize();
            // SetNavigationBarColor exists only from API level 21, so older devices keep their
            // default bar colour.
            if ((int) Build.VERSION.SdkInt >= 21)
            {
                Window.SetNavigationBarColor(new Color(34, 34, 34));
            }

            ConfigureAppsFlyer();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ThisActivity = this;
            ContextHolder.FormsContext = this;
        }

        protected override void OnPause()
        {
            base.OnPause();
            ThisActivity = null;
        }

        protected override void OnStop()
        {
            base.OnStop();
            ThisActivity = null;
        }

        private void TrySetNormalFontSize()
        {
            try
            {
                var configuration = Resources.Configuration;
                // Only enlarged system font scales are capped. A scale at or below 1 is left as
                // the user set it.
                if (configuration.FontScale > 1f)
                {
                    configuration.FontScale = 1f;
                    var metrics = new DisplayMetrics();
                    WindowManager.DefaultDisplay.GetMetrics(metrics);
                    // ScaledDensity sizes sp text, so it must follow the new scale. For example,
                    // Density 2.0 at a system scale of 1.3 gives 2.0 here instead of 2.6.
                    metrics.ScaledDensity = configuration.FontScale * metrics.Density;
                    BaseContext.Resources.UpdateConfiguration(configuration, metrics);
                }
            }
            catch (Exception e)
            {
            }
        }

        private void ConfigureAppsFlyer()
        {
            try
            {
                // Init registers the conversion delegate and Start begins tracking. Init must come
                // before Start, and both calls use the same dev key.
                AppsFlyerLib.Instance.Init("YOUR_APPSFLYER_DEV_KEY", new AppsFlyerConversionDelegate(),
                    Application);
                AppsFlyerLib.Instance.Start(Application, "YOUR_APPSFLYER_DEV_KEY");
            }
            catch (Exception e)
            {
                // The returned logging task is not awaited, so a failure here never blocks or
                // breaks activity creation.
                e.LogException("AppsFlyerReporting").ConfigureAwait(false);
            }
        }

        private Task<AppLaunchParameter> ReadUriContents(Android.Net.Uri dataUri)
        {
            // All work runs on a thread pool thread, so http reads stay off the UI thread, where
            // Android forbids network access.
            return Task.Run(async () =>
            {
                var result = new AppLaunchParameter();
                result.LaunchScheme = dataUri.Scheme;
                var fileSystemSchemes = new[] {"file", "content"};
                var regularWebSchemes = new[] {"http", "https"};
                var cameleonSchemes = new[] {"welrazo"};
                try
                {
                    // For the app's own scheme the payload comes from query parameters, checked in
                    // the order token, promoCodeId, loopShareId. The first non-empty one wins.
                    if (cameleonSchemes.Contains(dataUri.Scheme))
                    {
                        // FirstOrDefault yields null when a parameter is absent. Only the first
                        // value of a repeated parameter is used.
                        var encryptedDataString = dataUri.GetQueryParameters("token").FirstOrDefault();
                        var email = dataUri.GetQueryParameters("email").FirstOrDefault();
                        var promoCodeId = dataUri.GetQueryParameters("promoCodeId").FirstOrDefault();
                        var loopShareId = dataUri.GetQueryParameters("loopShareId").FirstOrDefault();
                        if (!string.IsNullOrEmpty(encryptedDataString))
                        {
                            // Malformed Base64 throws FormatException, which the catch below
                            // swallows, leaving only LaunchScheme set.
                            result.EncryptedData = Convert.FromBase64String(encryptedDataString);
                            result.AdditionalData = email;
                            result.AppLaunchParameterType = AppLaunchParameterType.WelrazoCloud;
                        }
                        else if (!string.IsNullOrEmpty(promoCodeId))
                        {
                            result.EncryptedData = Convert.FromBase64String(promoCodeId);
                            result.AdditionalData = null;
                            result.AppLaunchParameterType = AppLaunchParameterType.PromoCode;
                        }
                        else if (!string.IsNullOrEmpty(loopShareId))
                        {
                            // The loop share id is kept as plain text in AdditionalData, unlike
                            // the other two, which are Base64-decoded into EncryptedData.
                            result.EncryptedData = null;
                            result.AdditionalData = loopShareId;
                            result.AppLaunchParameterType = AppLaunchParameterType.LoopShare;
                        }
                    }
                    else
                    {
                        // file and content URIs open through the ContentResolver, and http and
                        // https through java.net.URL. Any other scheme gets no stream and ends in
                        // the catch below.
                        using (var inputStream =
                            fileSystemSchemes.Contains(dataUri.Scheme)
                                ? ContentResolver.OpenInputStream(dataUri)
                                : regularWebSchemes.Contains(dataUri.Scheme)
                                    ? new URL(dataUri.ToString()).OpenStream()
                                    : null
                        )
                        {
                            using (var memoryStream = new MemoryStream())
                            {
                                await inputStream.CopyToAsync(memoryStream);
                                result.EncryptedData = memoryStream.ToArray();
                                result.AppLaunchParameterType = AppLaunchParameterType.FileStream;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }

                // Exceptions never escape the task. Callers always get a result and must inspect
                // its fields to tell what, if anything, was read.
                return result;
            });
        }

        /// <summary>
        /// Dialog click handler that ends the whole process rather than only closing the activity.
        /// </summary>
        private void OnOkClick(object sender, DialogClickEventArgs e)
        {
            Process.KillProcess(Process.MyPid());
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            OnConfigurationChangedOccurred?.Invoke(this,
                new ConfigurationChangedEventArgs() {Orientation = newConfig.Orientation});
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            OnActivityResultOccurred?.Invoke(this,
                new ActivityResultEventArgs() {RequestCode = requestCode, ResultCode = resultCode, Data = data});
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            OnRequestPermissionsResultOccurred?.Invoke(this,
                new RequestPermissionsResultEventArgs()
                    {RequestCode = requestCode, Permissions = permissions, GrantResults = grantResults});
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            OnKeyPressed?.Invoke(this, keyCode);
            // The eight D-pad codes are consumed by returning true, so the base activity never
            // handles them. All other keys fall through to the default handling.
            if (keyCode == Keycode.DpadLeft || keyCode == Keycode.DpadRight ||
                keyCode == Keycode.DpadUp || keyCode == Keycode.DpadDown ||
                keyCode == Keycode.DpadDownLeft || keyCode == Keycode.DpadDownRight ||
                keyCode == Keycode.DpadUpLeft || keyCode == Keycode.DpadUpRight
            )
            {
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            OnKeyUnpressed?.Invoke(this, keyCode);
            // Mirrors OnKeyDown, so the release of a consumed D-pad key is also withheld from the
            // base activity.
            if (keyCode == Keycode.DpadLeft || keyCode == Keycode.DpadRight ||
                keyCode == Keycode.DpadUp || keyCode == Keycode.DpadDown ||
                keyCode == Keycode.DpadDownLeft || keyCode == Keycode.DpadDownRight ||
                keyCode == Keycode.DpadUpLeft || keyCode == Keycode.DpadUpRight
            )
            {
                return true;
            }

            return base.OnKeyUp(keyCode, e);
        }
    }
}

/*
 * Forwards attribution and conversion callbacks to Firebase Analytics, with one fixed event name
 * per callback. Each callback copies its data into a Bundle of string parameters on a thread-pool
 * task and logs the event, or logs it with no parameters when the data is null or empty. All four
 * callbacks share one FirebaseAnalytics instance, taken in the constructor from the context held
 * in DroidContextHolder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Com.Appsflyer;
using Firebase.Analytics;
using Java.Lang;

namespace Welrazo.Droid.Analytics
{
    /// <summary>
    /// Deriving from Java.Lang.Object lets the instance be handed to Java code as the listener
    /// interface it implements.
    /// </summary>
    public class AppsFlyerConversionDelegate : Object, IAppsFlyerConversionListener
    {
        private FirebaseAnalytics _firebaseAnalytics;

        public AppsFlyerConversionDelegate()
            : base()
        {
            // The context is read once, at construction, so later changes to it are not picked up
            // here.
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(DroidContextHolder.ContextHolder.FormsContext);
        }

        public void OnAppOpenAttribution(IDictionary<string, string> p0)
        {
            // Logging runs on a thread-pool task so the callback returns at once, which means
            // events from different callbacks may be logged in any order.
            Task.Run(() =>
            {
                if (p0 == null || !p0.Any())
                {
                    _firebaseAnalytics.LogEvent("af_app_open_attribution", null);
                    return;
                }

                Bundle bundle = new Bundle();

                foreach (KeyValuePair<string, string> pair in p0)
                {
                    bundle.PutString(pair.Key, pair.Value);
                }

                _firebaseAnalytics.LogEvent("af_app_open_attribution", bundle);
            });
        }

        public void OnAttributionFailure(string p0)
        {
            Task.Run(() =>
            {
                if (string.IsNullOrEmpty(p0))
                {
                    _firebaseAnalytics.LogEvent("af_attribution_failure", null);
                    return;
                }

                Bundle bundle = new Bundle();
                // The failure text is sent as a single parameter named p0.
                bundle.PutString("p0", p0);

                _firebaseAnalytics.LogEvent("af_attribution_failure", bundle);
            });
        }

        public void OnConversionDataFail(string p0)
        {
            Task.Run(() =>
            {
                if (string.IsNullOrEmpty(p0))
                {
                    _firebaseAnalytics.LogEvent("af_conversion_fail", null);
                    return;
                }

                Bundle bundle = new Bundle();
                bundle.PutString("p0", p0);

                _firebaseAnalytics.LogEvent("af_conversion_fail", bundle);
            });
        }

        public void OnConversionDataSuccess(IDictionary<string, Object> p0)
        {
            Task.Run(() =>
            {
                if (p0 == null || !p0.Any())
                    _firebaseAnalytics.LogEvent("af_conversion_data_success", null);
                else
                {
                    Bundle bundle = new Bundle();

                    foreach (KeyValuePair<string, Object> pair in p0)
                    {
                        // Values are stored as text; a null value is stored as a null string.
                        bundle.PutString(pair.Key, pair.Value?.ToString());
                    }

                    _firebaseAnalytics.LogEvent("af_conversion_data_success", bundle);
                }
            });
        }
    }
}

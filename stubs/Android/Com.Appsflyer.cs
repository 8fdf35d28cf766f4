// Stand-in for the Android host: the AppsFlyer SDK types the Android parts call; it reports
// nothing anywhere.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Com.Appsflyer
{
    public interface IAppsFlyerConversionListener : Android.Runtime.IJavaObject
    {
        void OnAppOpenAttribution(IDictionary<string, string> p0);

        void OnAttributionFailure(string p0);

        void OnConversionDataFail(string p0);

        void OnConversionDataSuccess(IDictionary<string, Java.Lang.Object> p0);
    }

    public class AppsFlyerLib : Java.Lang.Object
    {
        public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

        /// <summary>
        /// The key and listener are ignored, so the listener is never called here, unlike the SDK.
        /// </summary>
        public AppsFlyerLib Init(string key, IAppsFlyerConversionListener conversionDataListener, Context context)
        {
            return this;
        }

        public void Start(Application application, string key)
        {
        }

        public void LogEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues)
        {
        }
    }
}

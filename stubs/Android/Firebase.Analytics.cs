// Stand-in for the Android host: the Firebase Analytics types the Android parts call; an event
// is printed as one line and sent nowhere.
using System;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
    public class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics Instance = new FirebaseAnalytics();

        public static FirebaseAnalytics GetInstance(Context context)
        {
            return Instance;
        }

        public void LogEvent(string name, Bundle @params)
        {
            Console.WriteLine("[analytics] " + name + (@params == null ? string.Empty : " " + @params));
        }
    }
}

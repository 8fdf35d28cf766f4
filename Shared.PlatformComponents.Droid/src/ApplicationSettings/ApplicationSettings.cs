/*
 * Stores and reads typed key-value settings in the app's default Android shared preferences, and
 * is registered with the Xamarin.Forms dependency service as the Android settings implementation.
 * Every method takes the same lock and then opens the preferences. Writes also create an editor
 * and commit before the lock is released. The generic type picks the storage form: native
 * preference types where Android has one, ticks for dates, and invariant-culture strings for
 * double and decimal, so a read must ask for the type that was used to write.
 */
using System;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.ApplicationSettings.ApplicationSettings))]

namespace Shared.PlatformComponents.Droid.ApplicationSettings
{
    public class ApplicationSettings : Shared.PlatformComponents.ApplicationSettings.Interfaces.IApplicationSettings
    {
        #region Private Fields

        /// <summary>
        /// Shared by all four methods so that reads and writes on one instance do not interleave;
        /// separate instances do not share this lock.
        /// </summary>
        private readonly object locker = new object();

        #endregion Private Fields

        #region Public Methods

        public void AddOrUpdateValue<T>(string key, T value)
        {
            // Dispatch uses the generic argument, not the runtime type of value, so a value passed
            // as object falls to the default branch and throws.
            var typeCode = Type.GetTypeCode(typeof(T));

            lock (this.locker)
            {
                using Android.Content.ISharedPreferences settings = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

                using Android.Content.ISharedPreferencesEditor editor = settings.Edit();

                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        editor.PutBoolean(key, Convert.ToBoolean(value));
                        break;
                    case TypeCode.Single:
                        editor.PutFloat(key, Convert.ToSingle(value));
                        break;
                    case TypeCode.Int32:
                        editor.PutInt(key, Convert.ToInt32(value));
                        break;
                    case TypeCode.Int64:
                        editor.PutLong(key, Convert.ToInt64(value));
                        break;
                    case TypeCode.String:
                        editor.PutString(key, Convert.ToString(value));
                        break;
                    case TypeCode.DateTime:
                        // Stored as a long tick count, which GetValue turns back into a DateTime
                        // with new DateTime(ticks); the DateTime Kind is not stored.
                        editor.PutLong(key, Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture).Ticks);
                        break;
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        // Preferences have no double type, so the value is stored as text.
                        // Invariant culture writes 1.5 as "1.5" rather than "1,5", and GetValue
                        // parses it back with the same culture.
                        editor.PutString(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    default:
                        throw new ArgumentException($"Unsupported type provided: {value.GetType()}");
                }

                // Commit writes synchronously before the lock is released, so a following GetValue
                // sees the new value.
                editor.Commit();
            }
        }

        public bool Contains(string key)
        {
            bool returnValue = default;
            lock (this.locker)
            {
                using Android.Content.ISharedPreferences settings = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

                if (settings.Contains(key))
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }

        public T GetValue<T>(string key)
        {
            var typeCode = Type.GetTypeCode(typeof(T));

            lock (this.locker)
            {
                using Android.Content.ISharedPreferences settings = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);

                // Checked first because the Get calls below return their fallback (false, 0 or
                // empty) for a missing key; here a missing key reaches the throw instead.
                if (settings.Contains(key))
                {
                    switch (typeCode)
                    {
                        case TypeCode.Boolean:
                            return (T)(object)settings.GetBoolean(key, false);
                        case TypeCode.Single:
                            return (T)(object)settings.GetFloat(key, 0);
                        case TypeCode.Int32:
                            return (T)(object)settings.GetInt(key, 0);
                        case TypeCode.Int64:
                            return (T)(object)settings.GetLong(key, 0);
                        case TypeCode.String:
                            return (T)(object)settings.GetString(key, string.Empty);
                        case TypeCode.DateTime:
                            return (T)(object)new DateTime(settings.GetLong(key, 0));
                        case TypeCode.Double:
                            return (T)(object)Convert.ToDouble(settings.GetString(key, string.Empty), System.Globalization.CultureInfo.InvariantCulture);
                        case TypeCode.Decimal:
                            return (T)(object)Convert.ToDecimal(settings.GetString(key, string.Empty), System.Globalization.CultureInfo.InvariantCulture);
                        default:
                            throw new ArgumentException($"Unsupported type provided: {typeCode}");
                    }
                }

                // Reached only when the key is absent.
                throw new ArgumentException($"No entry with such key found.");
            }
        }

        public void Remove(string key)
        {
            lock (this.locker)
            {
                using Android.Content.ISharedPreferences settings = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Android.App.Application.Context);
                using Android.Content.ISharedPreferencesEditor editor = settings.Edit();

                if (settings.Contains(key))
                {
                    // Remove runs only when the key exists, so nothing is committed for a missing
                    // key.
                    editor.Remove(key);
                    editor.Commit();
                }
            }
        }

        #endregion Public Methods
    }
}

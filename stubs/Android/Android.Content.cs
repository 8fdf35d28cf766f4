// Stand-in for the Android host: the Android.Content types the Android parts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string AudioService = "audio";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> RegisteredReceivers = new List<(BroadcastReceiver, IntentFilter)>();

        private static readonly ContentResolver SharedContentResolver = new ContentResolver();

        public virtual string PackageName => Host.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public Resources Resources { get; } = new Resources();

        public ContentResolver ContentResolver => SharedContentResolver;

        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();

        /// <summary>
        /// The app's cache dir on external storage, under the data folder's external dir.
        /// </summary>
        public Java.IO.File ExternalCacheDir
        {
            get
            {
                var path = Path.Combine(Host.DataFolder, "external", "Android", "data", PackageName, "cache");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case AlarmService:
                    return AlarmManager.Shared;
                case AudioService:
                    return new AudioManager();
                case ConnectivityService:
                    return new ConnectivityManager();
                case NotificationService:
                    return NotificationManager.Shared;
                case WindowService:
                    return new WindowManager();
                default:
                    return null;
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return SharedPreferences.Open(name);
        }

        /// <summary>
        /// An intent naming an activity class starts it; views, shares, e-mails and choosers go
        /// to the screen, which prints them.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                Activity.Launch(intent);
            }
            else
            {
                Console.WriteLine("[intent] " + intent);
            }
        }

        /// <summary>
        /// Reaches, on the main thread, the receivers registered for its action and the app's
        /// receivers whose declared intent filter names it (a new instance each time).
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (RegisteredReceivers)
            {
                receivers = RegisteredReceivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            }
            receivers.AddRange(AppTypes.FindAllByIntentFilter<BroadcastReceiverAttribute>(intent).Select(t => (BroadcastReceiver)Activator.CreateInstance(t)));
            foreach (var receiver in receivers)
            {
                new Handler(Looper.MainLooper).Post(() => receiver.OnReceive(this, intent));
            }
        }

        /// <summary>
        /// Always returns null: no sticky broadcasts are kept, whereas Android returns the last
        /// sticky intent that matches the filter.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (RegisteredReceivers)
            {
                RegisteredReceivers.Add((receiver, filter));
            }
            return null;
        }

        /// <summary>
        /// Removes every registration of the receiver and does nothing if it was never registered,
        /// where Android throws IllegalArgumentException for an unregistered receiver.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (RegisteredReceivers)
            {
                RegisteredReceivers.RemoveAll(r => r.Receiver == receiver);
            }
        }

        /// <summary>
        /// Starts the service the intent names (see Service); null if the app has none for it.
        /// </summary>
        public ComponentName StartService(Intent service)
        {
            var serviceType = Service.Resolve(service);
            if (serviceType == null)
            {
                return null;
            }
            Service.Start(serviceType, service);
            return new ComponentName(serviceType);
        }

        /// <summary>
        /// Returns true whenever the app has a service for the intent, whether or not it was
        /// running; Android returns true only when a running service was stopped.
        /// </summary>
        public bool StopService(Intent service)
        {
            var serviceType = Service.Resolve(service);
            if (serviceType == null)
            {
                return false;
            }
            Service.Stop(serviceType);
            return true;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        internal ComponentName(Type type)
        {
            ClassName = type.FullName;
        }

        public string ClassName { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly string _action;

        public IntentFilter(string action)
        {
            _action = action;
        }

        /// <summary>
        /// Compares only the single action given to the constructor; Android's filters can hold
        /// several actions and also match categories and data.
        /// </summary>
        internal bool HasAction(string action)
        {
            return _action == action;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearTask = 0x8000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
        MultipleTask = 0x8000000,
        NewDocument = 0x80000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        private readonly List<string> _categories = new List<string>();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        /// <summary>
        /// The activity class an explicit intent names.
        /// </summary>
        public Type Component { get; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; private set; }

        /// <summary>
        /// The app an implicit intent is limited to.
        /// </summary>
        public string Package { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras.TryGetValue(name, out var value) ? value as string : null;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            _extras[name] = value;
            return this;
        }

        internal Intent PutExtra(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        /// <summary>
        /// Gives the action, data, type and each extra by the last dotted part of its key,
        /// lowercased, so ExtraText "hi" prints as "text=hi"; Android's form is "Intent { act=...
        /// }" and does not print extra values.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string> { Action };
            if (Data != null)
            {
                parts.Add("data=" + Data);
            }
            if (Type != null)
            {
                parts.Add("type=" + Type);
            }
            foreach (var extra in _extras)
            {
                var value = extra.Value is IEnumerable<object> list && !(extra.Value is string)
                    ? string.Join(", ", list)
                    : extra.Value?.ToString();
                parts.Add(extra.Key.Split('.').Last().ToLowerInvariant() + "=" + value);
            }
            return string.Join(" ", parts);
        }
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse(contentUri + "/" + id);
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public void Put(string key, string value)
        {
            Values[key] = value;
        }
    }

    /// <summary>
    /// Media inserted through it become files under the data folder's external dir, at their
    /// relative path and display name; queries answer from those folders; content URIs map back
    /// to the files.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _contentFiles = new Dictionary<string, string>();

        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
        {
            values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.RelativePath, out var relativePath);
            values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.DisplayName, out var displayName);
            // The media provider adds the extension the MIME type names, as DocumentFile.CreateFile does.
            if (displayName != null && values.Values.TryGetValue(Android.Provider.MediaStore.IMediaColumns.MimeType, out var mimeType)
                && !displayName.EndsWith("." + mimeType.Substring(mimeType.IndexOf('/') + 1), StringComparison.OrdinalIgnoreCase))
            {
                displayName += "." + mimeType.Substring(mimeType.IndexOf('/') + 1);
            }
            var path = Path.Combine(Host.DataFolder, "external", relativePath ?? string.Empty, displayName ?? Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return ContentUris.WithAppendedId(url, IdOf(url, path));
        }

        /// <summary>
        /// Answers a query for the media in one folder ("relative_path=?", the folder as its
        /// argument) from the files there of the table's kind (audio or video), with the columns
        /// asked for: id, display name, MIME type, date modified (seconds) or relative path.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var cursor = new Android.Database.MatrixCursor(projection);
            var folder = Path.Combine(Host.DataFolder, "external", selectionArgs[0]);
            var kind = uri.Path.Split('/')[2] + "/";
            foreach (var path in Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0])
            {
                var type = AndroidX.DocumentFile.Provider.DocumentFile.FromFile(new Java.IO.File(path)).Type;
                if (!type.StartsWith(kind))
                {
                    continue;
                }
                var columns = new Dictionary<string, object>
                {
                    { Android.Provider.BaseColumns.Id, IdOf(uri, path) },
                    { Android.Provider.MediaStore.IMediaColumns.DisplayName, Path.GetFileName(path) },
                    { Android.Provider.MediaStore.IMediaColumns.MimeType, type },
                    { Android.Provider.MediaStore.IMediaColumns.DateModified, new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds() },
                    { Android.Provider.MediaStore.IMediaColumns.RelativePath, selectionArgs[0] }
                };
                cursor.AddRow(projection.Select(column => columns[column]).ToArray());
            }
            return cursor;
        }

        /// <summary>
        /// Deletes the file the URI maps to; 1 if there was one, else 0.
        /// </summary>
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            var path = GetFilePath(url);
            if (!File.Exists(path))
            {
                return 0;
            }
            File.Delete(path);
            return 1;
        }

        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var path = GetFilePath(uri);
            if (mode.Contains("w") && !File.Exists(path))
            {
                File.WriteAllBytes(path, new byte[0]);
            }
            return new ParcelFileDescriptor(new Java.IO.FileDescriptor(path));
        }

        public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(GetFilePath(uri));
        }

        /// <summary>
        /// Truncates the file, as Android's default "w" mode does.
        /// </summary>
        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri)
        {
            return File.Create(GetFilePath(uri));
        }

        /// <summary>
        /// Inserted or queried media map to their files; file URIs and others name their path.
        /// </summary>
        internal string GetFilePath(Android.Net.Uri uri)
        {
            lock (_contentFiles)
            {
                return _contentFiles.TryGetValue(uri.ToString(), out var path) ? path : uri.Path;
            }
        }

        /// <summary>
        /// The id of a file in a media table: the one it was given before, else a new one.
        /// </summary>
        private long IdOf(Android.Net.Uri table, string path)
        {
            path = Path.GetFullPath(path);
            lock (_contentFiles)
            {
                var known = _contentFiles.FirstOrDefault(entry => entry.Value == path && entry.Key.StartsWith(table + "/")).Key;
                if (known != null)
                {
                    return long.Parse(known.Substring(known.LastIndexOf('/') + 1));
                }
                var id = _contentFiles.Count + 1;
                _contentFiles[ContentUris.WithAppendedId(table, id).ToString()] = path;
                return id;
            }
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
    }

    public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);

        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);

        float GetFloat(string key, float defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    /// <summary>
    /// One preferences file per name, kept as a JSON object in the data folder's shared_prefs
    /// dir and rewritten on every commit.
    /// </summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> OpenFiles = new Dictionary<string, SharedPreferences>();

        private readonly string _path;
        private readonly Dictionary<string, JsonElement> _values;

        private SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                : new Dictionary<string, JsonElement>();
        }

        public static SharedPreferences Open(string name)
        {
            lock (OpenFiles)
            {
                if (!OpenFiles.TryGetValue(name, out var preferences))
                {
                    preferences = new SharedPreferences(Host.GetDataPath("shared_prefs", name + ".json"));
                    OpenFiles[name] = preferences;
                }
                return preferences;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue, v => v.GetBoolean());

        public float GetFloat(string key, float defValue) => Get(key, defValue, v => v.GetSingle());

        public int GetInt(string key, int defValue) => Get(key, defValue, v => v.GetInt32());

        public long GetLong(string key, long defValue) => Get(key, defValue, v => v.GetInt64());

        public string GetString(string key, string defValue) => Get(key, defValue, v => v.GetString());

        /// <summary>
        /// A value stored as another type is read as the type asked for wherever JsonElement allows
        /// it (an int read by GetFloat), where Android throws ClassCastException.
        /// </summary>
        private T Get<T>(string key, T defValue, Func<JsonElement, T> read)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? read(value) : defValue;
            }
        }

        private void Apply(Dictionary<string, object> changes)
        {
            lock (_values)
            {
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        _values.Remove(change.Key);
                    }
                    else
                    {
                        _values[change.Key] = JsonSerializer.SerializeToElement(change.Value, change.Value.GetType());
                    }
                }
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _preferences;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();

            public Editor(SharedPreferences preferences)
            {
                _preferences = preferences;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            /// <summary>
            /// Always returns true; a failed write throws out of File.WriteAllText instead of
            /// making Commit return false as on Android.
            /// </summary>
            public bool Commit()
            {
                _preferences.Apply(_changes);
                _changes.Clear();
                return true;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }
        }
    }
}

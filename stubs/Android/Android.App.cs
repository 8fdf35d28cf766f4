// Stand-in for the Android host: the Android.App types the Android parts call; dialogs and
// notifications print, services and alarms run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content.Res;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    /// <summary>
    /// StartActivity creates the activity an explicit intent names and runs its lifecycle: the
    /// new one is created, started and resumed, the one before it paused and stopped.
    /// </summary>
    public class Activity : Context
    {
        private static readonly Queue<Intent> PendingLaunches = new Queue<Intent>();
        private static Activity _foreground;
        private static bool _isLaunching;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public Window Window { get; } = new Window();

        public Application Application => (Application)Application.Context;

        public Context BaseContext => this;

        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);

        public Resources.Theme Theme { get; } = new Resources.Theme();

        /// <summary>
        /// The activity in front, or null.
        /// </summary>
        public static Activity Foreground => _foreground;

        /// <summary>
        /// An activity started while another is being launched (from its OnCreate, say) is
        /// launched after it, as Android queues it; an activity declared with NoHistory is
        /// finished once another one covers it.
        /// </summary>
        internal static void Launch(Intent intent)
        {
            // Unlike Android, where startActivity returns at once and the activity is created
            // later, the first call here runs the new activity's OnCreate, OnStart and OnResume
            // synchronously on the calling thread, before it returns.
            lock (PendingLaunches)
            {
                PendingLaunches.Enqueue(intent);
                if (_isLaunching)
                {
                    return;
                }
                _isLaunching = true;
            }
            try
            {
                while (true)
                {
                    Intent next;
                    lock (PendingLaunches)
                    {
                        if (PendingLaunches.Count == 0)
                        {
                            return;
                        }
                        next = PendingLaunches.Dequeue();
                    }
                    LaunchNow(next);
                }
            }
            finally
            {
                lock (PendingLaunches)
                {
                    // If a launch throws, any launches still queued are dropped here as well.
                    PendingLaunches.Clear();
                    _isLaunching = false;
                }
            }
        }

        private static void LaunchNow(Intent intent)
        {
            var previous = _foreground;
            previous?.OnPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            _foreground = activity;
            if (previous != null)
            {
                previous.OnStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.IsFinishing = true;
                    previous.OnDestroy();
                }
            }
        }

        /// <summary>
        /// Android finishes an activity asynchronously and resumes the one beneath it. This stub
        /// runs OnPause, OnStop and OnDestroy at once, and if this activity was in front it leaves
        /// no activity in front.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
            if (_foreground == this)
            {
                _foreground = null;
                OnPause();
                OnStop();
            }
            OnDestroy();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Runs at once on the main thread, otherwise queues to it.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        /// <summary>
        /// Back with nothing to go back to finishes the activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Unhandled keys are not consumed.
        /// </summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        /// <summary>
        /// An intent naming an activity class starts it; a document-picking intent waits for the
        /// host's answer (Host.AnswerDocumentRequest), which comes back through OnActivityResult;
        /// any other intent is printed.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Android delivers the started activity's result to OnActivityResult when that
            // activity finishes. Here only the document-picking branch ever calls back; an
            // activity started through the other branch returns no result.
            if (intent.Component == null && (intent.Action == Intent.ActionOpenDocument || intent.Action == Intent.ActionOpenDocumentTree))
            {
                Host.RequestDocument(this, intent, requestCode);
            }
            else
            {
                StartActivity(intent);
            }
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void DeliverActivityResult(int requestCode, Result resultCode, Intent data)
        {
            RunOnUiThread(() => OnActivityResult(requestCode, resultCode, data));
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private IDialogInterfaceOnDismissListener _onDismissListener;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public event EventHandler ShowEvent;

        public bool IsShowing { get; private set; }

        protected string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public void SetTitle(string title)
        {
            Title = title;
        }

        /// <summary>
        /// The flag is only stored: neither Back nor a touch outside the dialog ever cancels a
        /// dialog here, while on Android a cancelable dialog can be cancelled that way.
        /// </summary>
        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
        {
            _onDismissListener = listener;
        }

        public void Show()
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            lock (Host.ShownDialogs)
            {
                Host.ShownDialogs.Add(this);
            }
            Print();
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the dialog as the screen shows it, for the host.
        /// </summary>
        public void Print()
        {
            Console.WriteLine("[dialog] " + Title);
            PrintContent();
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            IsShowing = false;
            lock (Host.ShownDialogs)
            {
                Host.ShownDialogs.Remove(this);
            }
            Console.WriteLine("[dialog closed] " + Title);
            _onDismissListener?.OnDismiss(this);
        }

        /// <summary>
        /// Android's cancel runs an OnCancelListener before dismissing. Here there is no cancel
        /// listener, so Cancel only dismisses.
        /// </summary>
        public void Cancel()
        {
            Dismiss();
        }

        protected virtual void PrintContent()
        {
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();

        protected AlertDialog(Context context) : base(context)
        {
        }

        protected string Message { get; private set; }

        public View View { get; private set; }

        public void SetMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Positive, negative or neutral (DialogButtonType); a click runs its handler, then
        /// dismisses the dialog.
        /// </summary>
        public Button GetButton(int whichButton)
        {
            return _buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        protected override void PrintContent()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                Console.WriteLine("  " + Message);
            }
            View?.Print("  ");
            foreach (var button in _buttons.Values)
            {
                Console.WriteLine("  [button] " + button.Text);
            }
        }

        private void SetButton(DialogButtonType which, string text, Action<int> onClick)
        {
            var button = new Button(Context) { Text = text };
            button.Click += (sender, e) =>
            {
                onClick?.Invoke((int)which);
                Dismiss();
            };
            _buttons[(int)which] = button;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.SetMessage(message);
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.View = view;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Positive, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return SetButton(DialogButtonType.Negative, text, handler);
            }

            public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener)
            {
                _dialog.SetButton(DialogButtonType.Neutral, text, which => listener?.OnClick(_dialog, which));
                return this;
            }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
            {
                _dialog.SetOnDismissListener(listener);
                return this;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }

            private Builder SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton(which, text, w => handler?.Invoke(_dialog, new DialogClickEventArgs(w)));
                return this;
            }
        }
    }

    public enum DialogButtonType
    {
        Neutral = -3,
        Negative = -2,
        Positive = -1
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public new void SetMessage(string message)
        {
            base.SetMessage(message);
            if (IsShowing)
            {
                Console.WriteLine("[progress] " + message);
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public bool Exported { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    /// <summary>
    /// The manifest's intent filter: an implicit intent with one of its actions reaches the
    /// service or receiver it is on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataHost { get; set; }

        public string DataMimeType { get; set; }

        public string[] DataMimeTypes { get; set; }

        public string[] DataPathPatterns { get; set; }

        public string DataScheme { get; set; }

        public string[] DataSchemes { get; set; }
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    /// <summary>
    /// StartService creates the service its intent names (by class, or by the action of its
    /// IntentFilter), calls OnCreate once and OnStartCommand for each start, on the main thread;
    /// StopService and StopSelf destroy it.
    /// </summary>
    public abstract class Service : Context
    {
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        private int _startId;
        private int _foregroundNotificationId;

        public abstract Android.OS.IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Shows the notification for as long as the service runs in the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            _foregroundNotificationId = id;
            NotificationManager.Shared.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _foregroundNotificationId != 0)
            {
                NotificationManager.Shared.Cancel(_foregroundNotificationId);
            }
            _foregroundNotificationId = 0;
        }

        public void StopSelf()
        {
            Stop(GetType());
        }

        internal static Type Resolve(Intent intent)
        {
            return intent.Component ?? AppTypes.FindByIntentFilter<ServiceAttribute>(intent);
        }

        internal static void Start(Type serviceType, Intent intent)
        {
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                Service service;
                lock (RunningServices)
                {
                    RunningServices.TryGetValue(serviceType, out service);
                }
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(serviceType);
                    lock (RunningServices)
                    {
                        RunningServices[serviceType] = service;
                    }
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++service._startId);
            });
        }

        internal static void Stop(Type serviceType)
        {
            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
            {
                Service service;
                lock (RunningServices)
                {
                    if (!RunningServices.TryGetValue(serviceType, out service))
                    {
                        return;
                    }
                    RunningServices.Remove(serviceType);
                }
                service.OnDestroy();
            });
        }
    }

    /// <summary>
    /// Finds the app's services and receivers by the intent filters declared on them, as the
    /// manifest lists them.
    /// </summary>
    internal static class AppTypes
    {
        public static Type FindByIntentFilter<TComponentAttribute>(Intent intent) where TComponentAttribute : Attribute
        {
            return FindAllByIntentFilter<TComponentAttribute>(intent).FirstOrDefault();
        }

        public static IEnumerable<Type> FindAllByIntentFilter<TComponentAttribute>(Intent intent) where TComponentAttribute : Attribute
        {
            if (intent.Action == null || (intent.Package != null && intent.Package != Host.PackageName))
            {
                return Enumerable.Empty<Type>();
            }
            // Only the action and package are matched; a filter's Categories and Data properties
            // are ignored. Android also matches an intent's categories and data against them.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(GetTypes)
                .Where(t => t.IsClass && !t.IsAbstract
                    && (typeof(TComponentAttribute) != typeof(ServiceAttribute) || t.GetCustomAttribute<TComponentAttribute>() != null || typeof(Service).IsAssignableFrom(t))
                    && (typeof(TComponentAttribute) != typeof(BroadcastReceiverAttribute) || t.GetCustomAttribute<TComponentAttribute>() != null)
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                .ToList();
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        public void EnableLights(bool lights)
        {
        }

        public void EnableVibration(bool vibration)
        {
        }
    }

    /// <summary>
    /// A notification as it is shown: the host taps it (ContentIntent.Send()) or one of its
    /// actions (Actions[i].ActionIntent.Send()).
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }

        public string Text { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        public Action[] Actions { get; private set; } = new Action[0];

        public void Print(int id)
        {
            Console.WriteLine("[notification " + id + "] " + Title + ": " + Text);
            foreach (var action in Actions)
            {
                Console.WriteLine("  [action] " + action.Title);
            }
        }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }

            public string Title { get; }

            public PendingIntent ActionIntent { get; }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();
            private readonly List<Action> _actions = new List<Action>();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// The channel id is dropped, and Notify shows the notification whatever channel it
            /// names. Android 8 and later does not post a notification whose channel was never
            /// created.
            /// </summary>
            public Builder SetChannelId(string channelId)
            {
                return this;
            }

            /// <summary>
            /// The flag is dropped, so ContentIntent.Send() leaves the notification in
            /// Host.ShownNotifications. Android removes an auto-cancel notification when it is
            /// tapped.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel)
            {
                return this;
            }

            public Builder AddAction(Action action)
            {
                _actions.Add(action);
                return this;
            }

            public Notification Build()
            {
                _notification.Actions = _actions.ToArray();
                return _notification;
            }
        }
    }

    /// <summary>
    /// Notifications shown are printed and kept in Host.ShownNotifications by id; a new one with
    /// the same id replaces the old.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Shared { get; } = new NotificationManager();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void DeleteNotificationChannel(string channelId)
        {
        }

        public void Notify(int id, Notification notification)
        {
            lock (Host.ShownNotifications)
            {
                Host.ShownNotifications[id] = notification;
            }
            notification.Print(id);
        }

        public void Cancel(int id)
        {
            bool removed;
            lock (Host.ShownNotifications)
            {
                removed = Host.ShownNotifications.Remove(id);
            }
            if (removed)
            {
                Console.WriteLine("[notification " + id + " closed]");
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        CancelCurrent = 0x10000000,
        Immutable = 0x4000000
    }

    /// <summary>
    /// Two pending intents are the same when they are of one kind, with one request code and an
    /// intent of the same action, class and package (extras do not count), as on Android.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Activity,
            Broadcast
        }

        private readonly Kind _kind;
        private readonly Context _context;
        private readonly int _requestCode;

        private PendingIntent(Kind kind, Context context, int requestCode, Intent intent)
        {
            _kind = kind;
            _context = context;
            _requestCode = requestCode;
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The flags are ignored, and each call returns a new object holding the given intent.
            // On Android, UpdateCurrent puts the new extras into the existing pending intent and
            // CancelCurrent cancels the old one.
            return new PendingIntent(Kind.Activity, context, requestCode, intent);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(Kind.Broadcast, context, requestCode, intent);
        }

        /// <summary>
        /// Starts the activity or sends the broadcast, as tapping the notification does.
        /// </summary>
        public void Send()
        {
            if (_kind == Kind.Activity)
            {
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => _context.StartActivity(Intent));
            }
            else
            {
                _context.SendBroadcast(Intent);
            }
        }

        public override bool Equals(object obj)
        {
            return obj is PendingIntent other && other._kind == _kind && other._requestCode == _requestCode
                && other.Intent.Action == Intent.Action && other.Intent.Component == Intent.Component && other.Intent.Package == Intent.Package;
        }

        public override int GetHashCode()
        {
            return (_kind, _requestCode, Intent.Action, Intent.Component, Intent.Package).GetHashCode();
        }
    }

    public enum AlarmType
    {
        ElapsedRealtime = 3
    }

    /// <summary>
    /// Holds the alarms set (printed), and sends each one's intent when its time comes while the
    /// host runs; setting an alarm with the same pending intent replaces it.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        internal static AlarmManager Shared { get; } = new AlarmManager();

        private readonly Dictionary<PendingIntent, object> _alarms = new Dictionary<PendingIntent, object>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            var token = new object();
            lock (_alarms)
            {
                _alarms[operation] = token;
            }
            // The alarm fires at this exact delay. Since API 19, Android may defer an alarm set
            // with Set so it can batch it with others.
            var delay = Math.Max(0, triggerAtMillis - Android.OS.SystemClock.ElapsedRealtime());
            Console.WriteLine("[alarm] in " + TimeSpan.FromMilliseconds(delay) + ": " + operation.Intent);
            new Android.OS.Handler(Android.OS.Looper.MainLooper).PostDelayed(() =>
            {
                lock (_alarms)
                {
                    if (!_alarms.TryGetValue(operation, out var current) || current != token)
                    {
                        return;
                    }
                    _alarms.Remove(operation);
                }
                operation.Send();
            }, delay);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (_alarms)
            {
                if (_alarms.Remove(operation))
                {
                    Console.WriteLine("[alarm cancelled] " + operation.Intent.Action);
                }
            }
        }
    }
}

// Stand-in for the Android host: the Android.App types the Android parts call; dialogs print.
using System;
using System.Collections.Generic;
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
        private static Activity _foreground;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public Window Window { get; } = new Window();

        internal static void Launch(Intent intent)
        {
            var previous = _foreground;
            previous?.OnPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            _foreground = activity;
            previous?.OnStop();
        }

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
            Console.WriteLine("[dialog] " + Title);
            PrintContent();
            ShowEvent?.Invoke(this, EventArgs.Empty);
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

        protected View View { get; private set; }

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

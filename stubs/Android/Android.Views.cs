// Stand-in for the Android host: the Android.Views types the Android parts call. Views keep
// their properties and lay out plainly; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        Top = 0x30,
        Left = 0x3,
        Right = 0x5,
        CenterVertical = 0x10,
        CenterHorizontal = 0x1,
        Center = 0x11
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        Center = 4
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 0x40000000,
        AtMost = unchecked((int)0x80000000)
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    public enum Keycode
    {
        Unknown = 0,
        Back = 4,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        Enter = 66,
        Menu = 82,
        Escape = 111,
        AppSwitch = 187,
        DpadUpLeft = 268,
        DpadDownLeft = 269,
        DpadUpRight = 270,
        DpadDownRight = 271
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
        Rotation90 = 1,
        Rotation180 = 2,
        Rotation270 = 3
    }

    public class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEvent(MotionEventActions action, float x, float y) : this(action)
        {
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; }

        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        /// <summary>
        /// The window's top view; its content frame (Android.Resource.Id.Content) holds the app's
        /// views.
        /// </summary>
        public View DecorView { get; } = new DecorViewGroup();

        /// <summary>
        /// The colour is dropped here, where Android would colour the navigation bar.
        /// </summary>
        public void SetNavigationBarColor(Color color)
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }
    }

    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class DecorViewGroup : ViewGroup
    {
        private readonly AndroidX.AppCompat.Widget.ContentFrameLayout _content;

        public DecorViewGroup() : base(Android.App.Application.Context)
        {
            _content = new AndroidX.AppCompat.Widget.ContentFrameLayout(Android.App.Application.Context) { Id = Android.Resource.Id.Content };
            AddView(_content);
        }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>
    /// The phone is held upright.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;

        public void GetMetrics(Android.Util.DisplayMetrics outMetrics)
        {
            // Always the fixed 1080x1920 phone from the DisplayMetrics defaults, whatever screen
            // runs the host, where Android reports the real display.
            var metrics = new Android.Util.DisplayMetrics();
            outMetrics.Density = metrics.Density;
            outMetrics.ScaledDensity = metrics.ScaledDensity;
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
        }

        public void GetSize(Point outSize)
        {
            var metrics = new Android.Util.DisplayMetrics();
            outSize.X = metrics.WidthPixels;
            outSize.Y = metrics.HeightPixels;
        }
    }

    public class View : Java.Lang.Object
    {
        private int _left;
        private int _top;
        private int _right;
        private int _bottom;
        private Color _backgroundColor;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public object Tag { get; set; }

        /// <summary>
        /// An unset id is 0 here, where Android starts views at NO_ID (-1), so FindViewById(0)
        /// matches any view that was given no id.
        /// </summary>
        public int Id { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        public int Width => _right - _left;

        public int Height => _bottom - _top;

        public int MeasuredWidth { get; private set; }

        public int MeasuredHeight { get; private set; }

        /// <summary>
        /// Always 0, where Android takes the larger of the minimum size and the background's
        /// minimum size, so the default OnMeasure gives 0 unless the spec is Exactly.
        /// </summary>
        protected int SuggestedMinimumWidth => 0;

        protected int SuggestedMinimumHeight => 0;

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>
        /// The stand-in gives no view the input focus.
        /// </summary>
        public bool HasFocus => false;

        public bool HasOnClickListeners => Click != null;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// The padding is dropped, unlike Android, which stores it for layout and for the Padding
        /// properties.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// Android sets Background to a ColorDrawable; here Background is left as it is, and only
        /// Draw reads this colour.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
            _backgroundColor = color;
        }

        /// <summary>
        /// Fills the view's background colour; the stand-in draws no content.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
            if (_backgroundColor.A != 0)
            {
                canvas.DrawColor(_backgroundColor);
            }
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // OnMeasure runs on every call, with no cache of repeated specs and no check that it
            // called SetMeasuredDimension, which Android enforces by throwing.
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        public void Layout(int l, int t, int r, int b)
        {
            var oldWidth = Width;
            var oldHeight = Height;
            var oldLeft = _left;
            var oldTop = _top;
            var oldRight = _right;
            var oldBottom = _bottom;
            var changed = l != _left || t != _top || r != _right || b != _bottom;
            _left = l;
            _top = t;
            _right = r;
            _bottom = b;
            if (Width != oldWidth || Height != oldHeight)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
            // OnLayout runs even when the bounds are unchanged, while Android runs it only on a
            // change or after a requested layout.
            OnLayout(changed, l, t, r, b);
            if (changed)
            {
                LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldLeft, oldTop, oldRight, oldBottom));
            }
        }

        /// <summary>
        /// This view if it has the id, otherwise the first descendant that has it.
        /// </summary>
        public virtual View FindViewById(int id)
        {
            return Id == id ? this : null;
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Android's default returns true for clickable views and performs the click on Up;
            // here the event is never handled, and Click is raised only through PerformClick.
            return false;
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        /// <summary>
        /// No window schedules a layout pass here; the host lays views out when it shows them.
        /// </summary>
        public void RequestLayout()
        {
        }

        public static int ResolveSize(int size, int measureSpec)
        {
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly:
                    return MeasureSpec.GetSize(measureSpec);
                case MeasureSpecMode.AtMost:
                    return Math.Min(size, MeasureSpec.GetSize(measureSpec));
                default:
                    return size;
            }
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(ResolveSize(SuggestedMinimumWidth, widthMeasureSpec), ResolveSize(SuggestedMinimumHeight, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>
        /// Writes the view's text, if any, for the host's screen.
        /// </summary>
        internal virtual void Print(string indent)
        {
        }

        public static class MeasureSpec
        {
            private const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & ~ModeMask) | ((int)mode & ModeMask);
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & ~ModeMask;
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & ModeMask);
            }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e)
            {
                Event = e;
            }

            public MotionEvent Event { get; }

            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }

            public int Top { get; }

            public int Right { get; }

            public int Bottom { get; }

            public int OldLeft { get; }

            public int OldTop { get; }

            public int OldRight { get; }

            public int OldBottom { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        /// <summary>
        /// Null outside the children, as on Android.
        /// </summary>
        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public void AddView(View child)
        {
            // Android throws if the child already has a parent; no parent is tracked here, so the
            // same view can sit in several groups.
            _children.Add(child);
        }

        public void RemoveView(View view)
        {
            _children.Remove(view);
        }

        public void RemoveAllViews()
        {
            _children.Clear();
        }

        public override View FindViewById(int id)
        {
            return base.FindViewById(id) ?? _children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var child in _children)
            {
                child.Draw(canvas);
            }
        }

        internal override void Print(string indent)
        {
            foreach (var child in _children)
            {
                child.Print(indent);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);

        bool PerformIdentifierAction(int id, int flags);

        void Clear();
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        IMenuItem SetIcon(Drawable icon);
    }

    public class Surface : Java.Lang.Object
    {
    }

    public interface ISurfaceHolder : IJavaObject
    {
        Surface Surface { get; }

        void AddCallback(ISurfaceHolderCallback callback);

        void RemoveCallback(ISurfaceHolderCallback callback);

        void SetFixedSize(int width, int height);

        void SetFormat(Format format);

        /// <summary>
        /// Null: the surface is never shown, so there is nothing to draw on.
        /// </summary>
        Canvas LockCanvas();

        void UnlockCanvasAndPost(Canvas canvas);
    }

    public interface ISurfaceHolderCallback : IJavaObject
    {
        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>
    /// Its surface is never shown on a screen here; as Android creates it once the view is put
    /// on screen, a callback added is told, on the main loop, that it was created and its size.
    /// </summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context)
        {
            Holder = new SurfaceHolder(this);
        }

        public ISurfaceHolder Holder { get; }

        public void SetZOrderOnTop(bool onTop)
        {
        }

        private sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            private readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();
            private readonly SurfaceView _view;

            public SurfaceHolder(SurfaceView view)
            {
                _view = view;
            }

            public Surface Surface { get; } = new Surface();

            public void AddCallback(ISurfaceHolderCallback callback)
            {
                _callbacks.Add(callback);
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                {
                    if (_callbacks.Contains(callback))
                    {
                        callback.SurfaceCreated(this);
                        // Width and Height are the view's laid-out size when the post runs, 0
                        // before any Layout, where Android reports the surface's own size.
                        callback.SurfaceChanged(this, Format.Unknown, _view.Width, _view.Height);
                    }
                });
            }

            public void RemoveCallback(ISurfaceHolderCallback callback)
            {
                _callbacks.Remove(callback);
            }

            /// <summary>
            /// Ignored, with no SurfaceChanged afterwards, where Android resizes the surface buffer
            /// and reports the new size.
            /// </summary>
            public void SetFixedSize(int width, int height)
            {
            }

            public void SetFormat(Format format)
            {
            }

            public Canvas LockCanvas()
            {
                return null;
            }

            public void UnlockCanvasAndPost(Canvas canvas)
            {
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6
    }
}

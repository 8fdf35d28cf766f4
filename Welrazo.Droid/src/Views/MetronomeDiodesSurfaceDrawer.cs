/*
 * Draws metronome beat "diodes" on a transparent SurfaceView hosted in a ViewGroup: one rounded
 * bar per beat, whose height and color come from a digit in BeatPattern, with the current beat in
 * white and vertical dividers every few beats derived from BarBase. Colors are copied into paints
 * when the surface is created, so callers must set them before that. RedrawDiodes locks the
 * holder's canvas and calls Draw, which reaches OnDraw; OnDraw paints everything and posts the
 * canvas. A tap in the middle band raises OnNthDiodeTapped with the beat index.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Views;

using Welrazo.Helpers;

using Xamarin.Forms.Platform.Android;

using Color = Android.Graphics.Color;

namespace Welrazo.Droid.Views
{
    public class MetronomeDiodesSurfaceDrawer : ViewGroup, ISurfaceHolderCallback
    {
        #region Public events
        /// <summary>
        /// Zero-based beat index from the tap's x position.
        /// </summary>
        public event EventHandler<int> OnNthDiodeTapped;
        #endregion

        #region Private consts
        private const int FramerateRefreshDelay = 10;
        #endregion

        #region Private fields
        private SurfaceView _surfaceView;
        private bool _isOnTop = false;
        private Paint _backgroundPaint;
        private Paint _dividerPaint;
        private Paint _currentTickPaint;
        private Paint _cowbellPaint;
        private Paint _accentPaint;
        private Paint _helperPaint;
        /// <summary>
        /// The three radii are stored in pixels; their setters multiply the dp value by density.
        /// </summary>
        private float _backgroundCornerRadiusTop;
        private float _backgroundCornerRadiusBottom;
        private float _diodeCornerRadius;
        private int _barBase = 0;
        /// <summary>
        /// Derived from BarBase; 0 turns dividers off.
        /// </summary>
        private int _barDividerTickCount;
        /// <summary>
        /// Beat drawn white; -1 highlights none.
        /// </summary>
        private int _currentTickNumber;
        #endregion

        #region Public properties
        public Xamarin.Forms.Color ParentBackgroundColor { get; set; }
        public Xamarin.Forms.Color BackgroundColor { get; set; }
        public Xamarin.Forms.Color CowbellDiodeColor { get; set; }
        public Xamarin.Forms.Color AccentDiodeColor { get; set; }
        public Xamarin.Forms.Color HelperDiodeColor { get; set; }

        /// <summary>
        /// Set in dp, read in pixels: setting 8 at density 2 reads back 16.
        /// </summary>
        public float BackgroundCornerRadiusTop { get => _backgroundCornerRadiusTop; set => _backgroundCornerRadiusTop = value * Android.Content.Res.Resources.System.DisplayMetrics.Density; }
        public float BackgroundCornerRadiusBottom { get => _backgroundCornerRadiusBottom; set => _backgroundCornerRadiusBottom = value * Android.Content.Res.Resources.System.DisplayMetrics.Density; }
        public float DiodeCornerRadius { get => _diodeCornerRadius; set => _diodeCornerRadius = value * Android.Content.Res.Resources.System.DisplayMetrics.Density; }
        public ISurfaceHolder Holder { get; set; }
        public bool IsSurfaceCreated { get; set; }
        /// <summary>
        /// Only true changes the surface's z-order; false just updates the field.
        /// </summary>
        public bool IsOnTop
        {
            get => _isOnTop;
            set
            {
                _isOnTop = value;
                if (value)
                {
                    _surfaceView?.SetZOrderOnTop(true); // necessary
                }
            }
        }
        /// <summary>
        /// One digit per beat: 3 uses the cowbell paint, 2 accent, 1 helper, anything else the
        /// divider paint. Beats past its end reuse the last digit read, or 3 if none; a non-digit
        /// makes Convert throw.
        /// </summary>
        public string BeatPattern { get; set; }
        public int BeatsPerBar { get; set; }
        public int BarBase
        {
            get => _barBase;
            set
            {
                _barBase = value;
                _barDividerTickCount = StaticHelpers.CalculateHelperNotesCount(value);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Transparent format lets the parent color show; registering the callback makes the
        /// surface methods below run.
        /// </summary>
        public MetronomeDiodesSurfaceDrawer(Context context) : base(context)
        {
            _surfaceView = new SurfaceView(context);

            AddView(_surfaceView);

            Holder = _surfaceView.Holder;
            Holder.SetFormat(Format.Transparent);
            Holder.AddCallback(this);

            _backgroundPaint = new Paint();
            _dividerPaint = new Paint();
            _currentTickPaint = new Paint();
            _cowbellPaint = new Paint();
            _accentPaint = new Paint();
            _helperPaint = new Paint();

            IsSurfaceCreated = false;
        }
        #endregion

        #region ISurfaceHolderCallback methods
        /// <summary>
        /// Redraws on resize only once the surface exists.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Format format, int width, int height)
        {
            if (IsSurfaceCreated)
            {
                RedrawDiodes(-1);
            }
        }

        /// <summary>
        /// Colors are copied here, so later color changes reach the paints only when the surface is
        /// created again.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            IsSurfaceCreated = true;

            _backgroundPaint.Color = BackgroundColor.ToAndroid();
            _dividerPaint.Color = Color.Gray;
            _dividerPaint.StrokeWidth = 3f;

            _currentTickPaint.Color = Color.White;

            _cowbellPaint.Color = CowbellDiodeColor.ToAndroid();

            _accentPaint.Color = AccentDiodeColor.ToAndroid();

            _helperPaint.Color = HelperDiodeColor.ToAndroid();

            RedrawDiodes(-1);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            IsSurfaceCreated = false;
        }
        #endregion

        #region Overridable methods

        /// <summary>
        /// The surface fills this view exactly, in local coordinates.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

            _surfaceView.Measure(width, height);
            _surfaceView.Layout(0, 0, r - l, b - t);
        }

        #endregion

        #region Public methods
        /// <summary>
        /// LockCanvas returns null when no surface is available, so nothing is drawn; OnDraw posts
        /// the locked canvas.
        /// </summary>
        public void RedrawDiodes(int tickNumber)
        {
            _currentTickNumber = tickNumber;
            Canvas canvas = Holder.LockCanvas();
            if (canvas != null)
            {
                Draw(canvas);
            }
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Taps count only in the band from 30% to 70% of the height, widened by 1 px each side.
        /// Example: width 800 with 4 beats gives 200 px per beat, and x 450 becomes 449, giving
        /// index 2.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                float diodeWidth = (float)Width / BeatsPerBar;
                float topCursorBorderPosition = Height * 0.3f - 1f;
                float bottomCursorBorderPosition = Height * 0.7f + 1f;
                float xPosition = e.GetX() - 1f;

                float yPosition = e.GetY();
                if (yPosition > topCursorBorderPosition && yPosition < bottomCursorBorderPosition)
                {
                    int n = (int)(xPosition / diodeWidth);
                    OnNthDiodeTapped?.Invoke(this, n);
                }
            }

            return base.OnTouchEvent(e);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            if (canvas is null)
            {
                return;
            }

            // Parent color fills the corners left outside the rounded background; color channels
            // from 0 to 1 are scaled to 0–255.
            canvas.DrawRGB((int)(ParentBackgroundColor.R * 255),
                (int)(ParentBackgroundColor.G * 255),
                (int)(ParentBackgroundColor.B * 255));

            // A zero radius squares that half, so with top 0 and bottom 16 only the bottom corners
            // of the 16 px round rectangle stay rounded.
            if (_backgroundCornerRadiusTop == 0)
            {
                canvas.DrawRect(0, 0, Width, Height / 2, _backgroundPaint);
            }

            if (_backgroundCornerRadiusBottom == 0)
            {
                canvas.DrawRect(0, Height / 2, Width, Height, _backgroundPaint);
            }

            canvas.DrawRoundRect(new RectF(0, 0, Width, Height), _backgroundCornerRadiusBottom > 0 ? _backgroundCornerRadiusBottom : _backgroundCornerRadiusTop, _backgroundCornerRadiusBottom > 0 ? _backgroundCornerRadiusBottom : _backgroundCornerRadiusTop, _backgroundPaint);

            int beatPatternNumber = 3;
            float diodeYStart = 0;
            // n diodes plus n+1 gaps of 5% of a diode fill the width: width 1050 with 4 beats
            // gives about 247 px per diode and a 12 px margin.
            float diodeWidth = Width / (1.05f * BeatsPerBar + .05f);
            float diodeXMargin = diodeWidth * .05f;
            float diodeYMarginTop = (Height * .3f);
            // Step between pattern levels. With height 300 the top margin is 90 and the step 40,
            // so levels 3, 2, 1 and 0 start at 88, 128, 168 and 208, and all end at 210.
            float diodeYMarginBottom = (Height - 2f * diodeYMarginTop) / 3f;

            for (int i = 0; i < BeatsPerBar; i++)
            {
                if (i < BeatPattern.Length)
                {
                    beatPatternNumber = Convert.ToInt32(BeatPattern[i].ToString());
                }

                diodeYStart = diodeYMarginBottom * (3 - beatPatternNumber) + diodeYMarginTop - 2f;

                // The current beat stays at its level's height but uses white.
                if (i == _currentTickNumber)
                {
                    DrawDiode(canvas, i * diodeWidth + (i + 1f) * diodeXMargin, diodeWidth, diodeXMargin, diodeYStart, diodeYMarginTop, _currentTickPaint);
                }
                else
                {
                    switch (beatPatternNumber)
                    {
                        case 3:
                            DrawDiode(canvas, i * diodeWidth + (i + 1f) * diodeXMargin, diodeWidth, diodeXMargin, diodeYStart, diodeYMarginTop, _cowbellPaint);
                            break;
                        case 2:
                            DrawDiode(canvas, i * diodeWidth + (i + 1f) * diodeXMargin, diodeWidth, diodeXMargin, diodeYStart, diodeYMarginTop, _accentPaint);
                            break;
                        case 1:
                            DrawDiode(canvas, i * diodeWidth + (i + 1f) * diodeXMargin, diodeWidth, diodeXMargin, diodeYStart, diodeYMarginTop, _helperPaint);
                            break;
                        default:
                            DrawDiode(canvas, i * diodeWidth + (i + 1f) * diodeXMargin, diodeWidth, diodeXMargin, diodeYStart, diodeYMarginTop, _dividerPaint);
                            break;
                    }
                }

                // A divider goes before every _barDividerTickCount-th beat, except the first beat,
                // inside the gap and from half the top margin down to a quarter of it above the
                // bottom.
                if (i > 0
                    && _barDividerTickCount > 0
                    && i % _barDividerTickCount == 0)
                {
                    DrawVerticalDividerLine(canvas, i * diodeWidth + (i + 0.25f) * diodeXMargin, diodeYMarginTop * .5f, Height - diodeYMarginTop * .25f);
                }
            }

            // Pairs with LockCanvas in RedrawDiodes; any exception from posting is ignored.
            try
            {
                Holder.UnlockCanvasAndPost(canvas);
            }
            catch (Exception) { }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// yMarginTop is the diode's top y and yMarginBottom its distance from the bottom; each
        /// side is inset by xMargin. The float DrawRoundRect overload exists only from API 21, so
        /// older versions draw square corners.
        /// </summary>
        private void DrawDiode(Canvas canvas, float xStart, float width, float xMargin, float yMarginTop, float yMarginBottom, Paint paint)
        {
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                canvas.DrawRoundRect(xStart + xMargin, yMarginTop, xStart + width - xMargin, Height - yMarginBottom, _diodeCornerRadius, _diodeCornerRadius, paint);
            }
            else
            {
                canvas.DrawRect(xStart + xMargin, yMarginTop, xStart + width - xMargin, Height - yMarginBottom, paint);
            }
        }

        /// <summary>
        /// Uses the divider paint: gray, with a 3 px stroke.
        /// </summary>
        private void DrawVerticalDividerLine(Canvas canvas, float xPosition, float y1Position, float y2Position)
        {
            canvas.DrawLine(xPosition, y1Position, xPosition, y2Position, _dividerPaint);
        }
        #endregion
    }
}

/*
 * Draws the metronome's beat diodes through a MetronomeDiodesSurfaceDrawer native control that
 * mirrors a MetronomeDiodesView. For a visible element the renderer copies colours, corner radii
 * and beat layout into a new drawer. It listens for MetronomeDiodeLit messages that carry a tick
 * number and lights the matching diode, and it pushes later bar and pattern changes to the drawer.
 * Diode taps flow back the other way as a new BeatPattern on the shared view. The view's dispose
 * event, or the removal of a visible element, unsubscribes everything and removes the drawer.
 */
using System;
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Welrazo.Droid.Renderers;
using Welrazo.Droid.Views;
using Welrazo.Timing;
using Welrazo.Views;
using Welrazo.Helpers;

[assembly: ExportRenderer(typeof(MetronomeDiodesView), typeof(MetronomeDiodesViewRenderer))]
namespace Welrazo.Droid.Renderers
{
    public class MetronomeDiodesViewRenderer :
        ViewRenderer<MetronomeDiodesView, MetronomeDiodesSurfaceDrawer>
    {
        MetronomeDiodesView _crossPlatformView;
        MetronomeDiodesSurfaceDrawer _imageDrawer;

        public MetronomeDiodesViewRenderer(Context context) 
            : base(context)
        {
        }

        protected override void OnElementChanged(
        ElementChangedEventArgs<MetronomeDiodesView> e)
        {
            base.OnElementChanged(e);

            // Only a visible element gets wired up, so only a visible one has anything to release.
            if (e.OldElement != null &&
                e.OldElement.IsVisible)
            {
                ReleaseResources();
            }

            if (e.NewElement != null &&
                e.NewElement.IsVisible)
            {
                _crossPlatformView = e.NewElement;

                // Ticks from any IMetronomeDiodeLighter sender are passed to
                // LightUpMetronomeDiode; the sender itself is not used.
                MessagingCenter.Subscribe<IMetronomeDiodeLighter, int>(
                    this, "MetronomeDiodeLit",
                    (metronome, tickNumber) =>
                    {
                        LightUpMetronomeDiode(tickNumber);
                    });

                // Lets the shared view trigger the release directly, apart from element changes.
                _crossPlatformView.OnDisposeCalled += CrossPlatformView_OnDisposeCalled;

                // The drawer is created for each new element and copies its look and pattern from
                // the shared view.
                if (Control == null || e.OldElement != null)
                {
                    _imageDrawer = new MetronomeDiodesSurfaceDrawer(base.Context)
                    {
                        ParentBackgroundColor = _crossPlatformView.ParentBackgroundColor,
                        BackgroundColor = _crossPlatformView.BackgroundColor,
                        CowbellDiodeColor = _crossPlatformView.CowbellDiodeColor,
                        AccentDiodeColor = _crossPlatformView.AccentDiodeColor,
                        HelperDiodeColor = _crossPlatformView.HelperDiodeColor,
                        BackgroundCornerRadiusTop = _crossPlatformView.BackgroundCornerRadiusTop,
                        BackgroundCornerRadiusBottom = _crossPlatformView.BackgroundCornerRadiusBottom,
                        DiodeCornerRadius = _crossPlatformView.DiodeCornerRadius,
                        BeatsPerBar = _crossPlatformView.BeatsPerBar,
                        BeatPattern = _crossPlatformView.BeatPattern,
                        BarBase = _crossPlatformView.BarBase,
                        IsOnTop = _crossPlatformView.IsOnTop,
                    };

                    // The tap handler is detached again in ReleaseResources.
                    _imageDrawer.OnNthDiodeTapped += ImageDrawer_OnNthDiodeTapped;

                    SetNativeControl(_imageDrawer);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes are handled only while the tracked view is visible.
            if (_crossPlatformView?.IsVisible ?? false)
            {
                if (e.PropertyName == MetronomeDiodesView.BarBaseProperty.PropertyName ||
                    e.PropertyName == MetronomeDiodesView.BeatsPerBarProperty.PropertyName)
                {
                    // NOTE hard problem here: 
                    // There are two separate objects, which are basically the same thing 
                    // and both have the same List<int>. 
                    // But when you change the number in the list, it somehow doesn't get 
                    // through the cross platform-renderer barrier
                    _imageDrawer.BeatsPerBar = _crossPlatformView.BeatsPerBar;
                    _imageDrawer.BarBase = _crossPlatformView.BarBase;
                    // Redraws at once, so the new diode count shows without waiting for the next
                    // tick.
                    _imageDrawer.RedrawDiodes(-1);
                }

                if (e.PropertyName == MetronomeDiodesView.BeatPatternProperty.PropertyName)
                {
                    // The pattern is copied from the view, as the bar settings are above, before a
                    // full redraw.
                    _imageDrawer.BeatPattern = _crossPlatformView.BeatPattern;
                    _imageDrawer.RedrawDiodes(-1);
                }
            }
        }

        void ImageDrawer_OnNthDiodeTapped(object sender, int tappedDiodeIndex)
        {
            // ChangeSelectedDiode turns the tapped index into a new pattern, which is stored back
            // on the shared view.
            if (_crossPlatformView != null)
                _crossPlatformView.BeatPattern = StaticHelpers.ChangeSelectedDiode(
                    _crossPlatformView.BeatPattern, tappedDiodeIndex);
        }

        public void LightUpMetronomeDiode(int tickNumber)
        {
            // Ticks that arrive before the drawer's surface exists are dropped, not drawn.
            if (_imageDrawer?.IsSurfaceCreated ?? false)
                _imageDrawer?.RedrawDiodes(tickNumber);
        }

        #region Resource managment
        void CrossPlatformView_OnDisposeCalled(object sender, EventArgs e)
        {
            ReleaseResources();
        }

        /// <summary>
        /// Unsubscribes from events and object references here for garbage collection
        /// </summary>
        void ReleaseResources()
        {
            if (_crossPlatformView != null)
                _crossPlatformView.OnDisposeCalled -= CrossPlatformView_OnDisposeCalled;

            if (_imageDrawer != null)
                _imageDrawer.OnNthDiodeTapped -= ImageDrawer_OnNthDiodeTapped;

            MessagingCenter.Unsubscribe<IMetronomeDiodeLighter, int>
                (this, "MetronomeDiodeLit");

            TryRemoveAllViews();
        }

        void TryRemoveAllViews()
        {
            try
            {
                // Any exception while removing the drawer is caught and ignored.
                RemoveAllViews();
            }
            catch (Exception ex) { }
        }
        #endregion
    }
}

/*
 * Shows a Xamarin.Forms ad view as a native Android banner, pinned below the action bar on top of
 * the current activity's content. ShowRestBannerAd builds a full-width RelativeLayout whose top
 * margin is the action bar height, puts a gray LinearLayout of the banner's pixel height inside
 * it, and fills that with the ad view's renderer before attaching the layout to the content frame.
 * When the rendered view's right edge moves, the layout-change handler recomputes the margin and
 * rebuilds the renderer at the container's new width on the main thread. HideRestBannerAd empties
 * both layouts and drops the Forms view, so any later refresh leaves the container empty.
 */
using System;

using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Widget;

using Welrazo.ExceptionsReporting;
using Welrazo.RestAds.Interfaces;
using Welrazo.RestAds.Views;

using DroidContextHolder;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Rectangle = Xamarin.Forms.Rectangle;
using Color = Android.Graphics.Color;
using RelativeLayout = Android.Widget.RelativeLayout;
using View = Android.Views.View;
using Orientation = Android.Widget.Orientation;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.RestAds.InterfaceImplementations.RestAdDisplayer))]

namespace Welrazo.Droid.RestAds.InterfaceImplementations
{
    /// <summary>
    /// Keeps every member through linking, since the class is created by DependencyService through
    /// the assembly attribute above rather than by direct reference.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class RestAdDisplayer : IRestAdDisplayer
    {
        /// <summary>
        /// Pixel height used as the top margin when the theme attribute cannot be resolved or the
        /// lookup throws.
        /// </summary>
        private const int DefaultActionBarHeight = 147;

        /// <summary>
        /// Wrapper added to the activity's content frame; its top margin pushes the banner below
        /// the action bar, and Hide empties it without detaching it.
        /// </summary>
        private RelativeLayout _relativeLayout;
        private LinearLayout _adContainer;
        /// <summary>
        /// Forms ad view; null after Hide, which makes RefreshNativeBannerAd only clear the
        /// container.
        /// </summary>
        private RestAdView _crossPlatformAdView;
        /// <summary>
        /// Native view of the latest renderer, kept so its LayoutChange handler can be detached
        /// before a new renderer replaces it.
        /// </summary>
        private View _nativeAdView;
        /// <summary>
        /// In device-independent units; multiplied by density wherever a pixel size is needed.
        /// </summary>
        private int _bannerHeight;
        /// <summary>
        /// Written both in ShowRestBannerAd and in the main-thread callback of the layout-change
        /// handler.
        /// </summary>
        private volatile int _actionBarHeight;

        public RestAdDisplayer()
        {
            _actionBarHeight = 0;
        }

        #region Private methods

        /// <summary>
        /// Resolves a theme attribute by its numeric id on the Forms context and converts the
        /// complex dimension to pixels with the system display metrics; any failure, including a
        /// null context, yields DefaultActionBarHeight.
        /// </summary>
        private int GetActionBarHeight()
        {
            try
            {
                TypedValue typedValue = new TypedValue();
                if (ContextHolder.FormsContext.Theme.ResolveAttribute(2130903046, typedValue, true))
                {
                    return TypedValue.ComplexToDimensionPixelSize(
                        typedValue.Data, Android.Content.Res.Resources.System.DisplayMetrics
                    );
                }
            }
            catch (Exception)
            {
                return DefaultActionBarHeight;
            }

            return DefaultActionBarHeight;
        }

        #endregion

        #region IRestAdDisplayer implementation

        /// <summary>
        /// Example: density 2 and 1080 px width give screenWidth 540 dp; bannerHeight 50 gives a
        /// 100 px container. Each call builds and adds a new wrapper, and any failure is only
        /// logged.
        /// </summary>
        public void ShowRestBannerAd(RestAdView adView, int bannerHeight)
        {
            try
            {
                _crossPlatformAdView = adView;
                _bannerHeight = bannerHeight;

                float density = Android.Content.Res.Resources.System.DisplayMetrics.Density;
                float screenWidth = Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels / density;

                _actionBarHeight = GetActionBarHeight();

                _relativeLayout = new RelativeLayout(ContextHolder.FormsContext);
                RelativeLayout.LayoutParams relativeLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                relativeLayoutParam.SetMargins(0, _actionBarHeight, 0, 0);
                _relativeLayout.SetGravity(GravityFlags.Top);
                _relativeLayout.LayoutParameters = relativeLayoutParam;

                _adContainer = new LinearLayout(ContextHolder.FormsContext);
                _adContainer.Orientation = Orientation.Horizontal;
                _adContainer.SetBackgroundColor(Color.Gray);
                _adContainer.SetGravity(GravityFlags.CenterVertical);

                RelativeLayout.LayoutParams adContainerParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, (int)(bannerHeight * density));
                adContainerParam.AddRule(LayoutRules.AlignParentTop);
                adContainerParam.AddRule(LayoutRules.CenterHorizontal);
                _adContainer.LayoutParameters = adContainerParam;

                // The container is filled before it joins the wrapper, and the wrapper joins the
                // content frame last.
                RefreshNativeBannerAd(screenWidth, _bannerHeight);

                _relativeLayout.AddView(_adContainer);

                // The cast throws if the content frame is not a ContentFrameLayout; the catch
                // below then only logs it.
                ContentFrameLayout contentFrameLayout = (ContentFrameLayout)ContextHolder.FormsContext.Window.DecorView.FindViewById(Android.Resource.Id.Content);
                contentFrameLayout.AddView(_relativeLayout);
            }
            catch (Exception exception)
            {
                // The logging task is not awaited, so the caller never sees the exception.
                exception.LogException("RestAdsDisplayer").ConfigureAwait(false);
            }
        }

        public void HideRestBannerAd()
        {
            try
            {
                _adContainer?.RemoveAllViews();
                _relativeLayout?.RemoveAllViews();

                _crossPlatformAdView = null;
            }
            catch (Exception exception)
            {
                exception.LogException("RestAdsDisplayer").ConfigureAwait(false);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Takes width and height in dp. Detaching the handler from the previous native view stops
        /// old views from triggering refreshes; the Forms element is laid out in dp and the native
        /// view at the same size in pixels, e.g. 540 × 50 dp becomes 1080 × 100 px at density 2.
        /// </summary>
        private void RefreshNativeBannerAd(float screenWidth, int bannerHeight)
        {
            _adContainer.RemoveAllViews();

            RelativeLayout.LayoutParams layoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParam.AddRule(LayoutRules.AlignParentTop);
            layoutParam.AddRule(LayoutRules.CenterHorizontal);

            if (_crossPlatformAdView != null)
            {
                if (_nativeAdView != null)
                {
                    _nativeAdView.LayoutChange -= NativeAdView_LayoutChange;
                }

                float density = Android.Content.Res.Resources.System.DisplayMetrics.Density;

                IVisualElementRenderer renderer = Platform.CreateRendererWithContext(_crossPlatformAdView, ContextHolder.FormsContext);
                _nativeAdView = renderer.View;
                _nativeAdView.LayoutParameters = layoutParam;

                _crossPlatformAdView.Layout(new Rectangle(0, 0, (int)screenWidth, bannerHeight));

                _nativeAdView.Layout(0, 0, (int)(screenWidth * density), (int)(bannerHeight * density));

                _adContainer.AddView(_nativeAdView);
                _nativeAdView.LayoutChange += NativeAdView_LayoutChange;
            }
        }

        /// <summary>
        /// Reacts only when the right edge moves, so height-only changes are ignored. Work is
        /// posted to the main thread, so exceptions thrown there are outside this try block.
        /// </summary>
        private void NativeAdView_LayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            try
            {
                if (_adContainer != null && e.OldRight != e.Right)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _actionBarHeight = GetActionBarHeight();

                        if (_relativeLayout != null)
                        {
                            ViewGroup.MarginLayoutParams relativeLayoutParam = _relativeLayout.LayoutParameters as ViewGroup.MarginLayoutParams;

                            if (relativeLayoutParam != null)
                            {
                                relativeLayoutParam.SetMargins(0, _actionBarHeight, 0, 0);
                            }

                            _relativeLayout.LayoutParameters = relativeLayoutParam;
                        }

                        // Container pixels back to dp, e.g. 1080 px at density 2 gives 540.
                        float screenWidth = _adContainer.Width / Android.Content.Res.Resources.System.DisplayMetrics.Density;

                        RefreshNativeBannerAd(screenWidth, _bannerHeight);
                    });
                }
            }
            catch (Exception exception)
            {
                exception.LogException("RestAdsDisplayer").ConfigureAwait(false);
            }
        }
        #endregion
    }
}

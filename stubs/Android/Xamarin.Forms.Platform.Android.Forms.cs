// Stand-in for the Android host: Forms.Init, the platform services it installs, and the Forms
// activity's lifecycle, as Xamarin.Forms' own Android platform does them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(ResourcesProvider))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>
        /// Installs the platform services (main-thread loop, timers, named sizes, "Android", phone
        /// idiom) and registers the loaded assemblies' renderers, effects and dependencies.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            Device.SetIdiom(TargetIdiom.Phone);
            LoadAppAssemblies();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportFontAttribute) });
            IsInitialized = true;
        }

        /// <summary>
        /// Loads every assembly in the app's folder, as Xamarin.Android loads all the assemblies
        /// of the package at start-up, so the registrations of parts that no loaded code names yet
        /// are found too.
        /// </summary>
        private static void LoadAppAssemblies()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var path in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(path);
                    if (loaded.Add(name.Name))
                    {
                        Assembly.Load(name);
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException)
                {
                    // Native libraries and assemblies this runtime cannot load are no part of the
                    // app's managed code.
                }
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        public bool IsInvokeRequired => Looper.MyLooper() != Looper.MainLooper;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            new Handler(Looper.MainLooper).Post(action);
        }

        public Ticker CreateTicker()
        {
            return new AndroidTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// Android's Material text sizes, in sp.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 18;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Title:
                    return 24;
                default:
                    return 14;
            }
        }

        /// <summary>
        /// Native views are not measured here: nothing is drawn, so every view asks for no room.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await HttpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("The Android stand-in has no isolated storage.");
        }

        public void OpenUriAction(Uri uri)
        {
            Forms.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));
        }

        public void QuitApplication()
        {
            (Forms.Context as global::Android.App.Activity)?.Finish();
            Looper.MainLooper.Quit();
        }

        /// <summary>
        /// Calls back on the main thread after each interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new Handler(Looper.MainLooper);
            void Tick()
            {
                if (callback())
                {
                    handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
                }
            }
            handler.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        /// <summary>
        /// Signals animations at the display's 60 frames a second, on the main thread.
        /// </summary>
        private sealed class AndroidTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => new Handler(Looper.MainLooper).Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>
    /// The system resources every Application starts with; the device defines no system styles.
    /// </summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private readonly global::Android.Util.DisplayMetrics _metrics;

        public AndroidDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            _metrics = metrics;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }

    /// <summary>
    /// Lays out the main page and modal pages, and sends Appearing and Disappearing as the
    /// platform's page renderers do when they are put on screen or taken off it (on the main
    /// loop, after the change): a flyout's menu and detail both, a navigation page's top page,
    /// and the pages pushed and popped on it.
    /// </summary>
    internal static class PageAppearance
    {
        private static readonly ConditionalWeakTable<Page, object> Watched = new ConditionalWeakTable<Page, object>();
        private static readonly ConditionalWeakTable<Page, object> OnScreen = new ConditionalWeakTable<Page, object>();

        /// <summary>
        /// Lays a main or modal page out over the whole screen, as its renderer does, then shows it.
        /// </summary>
        public static void ShowOnScreen(Page page)
        {
            Post(page, () => LayOut(page));
            Show(page);
        }

        /// <summary>
        /// A flyout's menu and detail each get the whole screen, as the phone's popover shows them.
        /// </summary>
        private static void LayOut(Page page)
        {
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            if (!OnScreen.TryGetValue(page, out _))
            {
                OnScreen.Add(page, null);
                page.DescendantAdded += (sender, e) => EnablePlatform(e.Element);
            }
            EnablePlatform(page);
            if (page is IMasterDetailPageController masterDetail)
            {
                masterDetail.MasterBounds = screen;
                masterDetail.DetailBounds = screen;
            }
            if (page is IFlyoutPageController flyout)
            {
                flyout.FlyoutBounds = screen;
                flyout.DetailBounds = screen;
            }
            page.Layout(screen);
            page.ForceLayout();
        }

        public static void Show(Page page)
        {
            Post(page, () => Appear(page));
        }

        public static void Hide(Page page)
        {
            Post(page, () => Disappear(page));
        }

        private static void Appear(Page page)
        {
            if (page != null)
            {
                Watch(page);
                page.SendAppearing();
                ForEachShownChild(page, Appear);
            }
        }

        private static void Disappear(Page page)
        {
            if (page != null)
            {
                ForEachShownChild(page, Disappear);
                page.SendDisappearing();
            }
        }

        private static void Post(Page page, Action action)
        {
            if (page != null)
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        /// <summary>
        /// Every element of a page on screen has its renderer, and so is measured and laid out;
        /// so have those added later. Views with a renderer of their own ([assembly: ExportRenderer])
        /// get it made here, as the platform's packager makes a child's renderer when it is added.
        /// </summary>
        private static void EnablePlatform(Element element)
        {
            if (element is IScrollViewController scrollView)
            {
                scrollView.ScrollToRequested -= ScrollTo;
                scrollView.ScrollToRequested += ScrollTo;
            }
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var handlerType = Registrar.Registered.GetHandlerTypeForObject(visual);
                if (visual is View && handlerType != null && typeof(IVisualElementRenderer).IsAssignableFrom(handlerType))
                {
                    Platform.GetRenderer(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                EnablePlatform(child);
            }
        }

        /// <summary>
        /// Scrolls as the ScrollView's renderer does, after the layout queued before: sets the
        /// scrolled position (an element's, for a scroll to an element; within the content, as
        /// Android's scroll views keep it), then sends scroll finished, which completes
        /// ScrollToAsync.
        /// </summary>
        private static void ScrollTo(object sender, ScrollToRequestedEventArgs e)
        {
            var scrollView = (ScrollView)sender;
            var controller = (IScrollViewController)scrollView;
            new Handler(Looper.MainLooper).Post(() =>
            {
                var position = e.Mode == ScrollToMode.Element
                    ? controller.GetScrollPositionForElement((VisualElement)e.Element, e.Position)
                    : new Point(e.ScrollX, e.ScrollY);
                controller.SetScrolledPosition(
                    Math.Max(0, Math.Min(position.X, scrollView.ContentSize.Width - scrollView.Width)),
                    Math.Max(0, Math.Min(position.Y, scrollView.ContentSize.Height - scrollView.Height)));
                controller.SendScrollFinished();
            });
        }

        private static void ForEachShownChild(Page page, Action<Page> action)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    action(masterDetail.Master);
                    action(masterDetail.Detail);
                    break;
                case FlyoutPage flyout:
                    action(flyout.Flyout);
                    action(flyout.Detail);
                    break;
                case IPageContainer<Page> container:
                    action(container.CurrentPage);
                    break;
            }
        }

        private static void Watch(Page page)
        {
            if (Watched.TryGetValue(page, out _))
            {
                return;
            }
            Watched.Add(page, null);
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    Hide(stack.Count > 1 ? stack[stack.Count - 2] : null);
                    Post(e.Page, () => LayOut(e.Page));
                    Show(e.Page);
                };
                navigation.Popped += (sender, e) =>
                {
                    Hide(e.Page);
                    Show(navigation.CurrentPage);
                };
                navigation.PoppedToRoot += (sender, e) =>
                {
                    foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                    {
                        Hide(popped);
                    }
                    Show(navigation.CurrentPage);
                };
            }
            else if (page is MasterDetailPage || page is FlyoutPage)
            {
                page.PropertyChanging += (sender, e) =>
                {
                    if (e.PropertyName == "Detail")
                    {
                        Hide(page is FlyoutPage flyout ? flyout.Detail : ((MasterDetailPage)page).Detail);
                    }
                };
                page.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Detail")
                    {
                        Post(page, () => LayOut(page));
                        Show(page is FlyoutPage flyout ? flyout.Detail : ((MasterDetailPage)page).Detail);
                    }
                };
            }
        }
    }

    /// <summary>
    /// Starts, resumes and sleeps the loaded application as the activity is started, resumed
    /// and paused.
    /// </summary>
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Application _application;
        private bool _isStarted;
        private bool _isPaused;

        /// <summary>
        /// The layouts of the action bar and the tabs; nothing is inflated here.
        /// </summary>
        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            Xamarin.Forms.Application.Current = application;
            application.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                {
                    PageAppearance.Hide(application.MainPage);
                }
            };
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
                {
                    PageAppearance.ShowOnScreen(application.MainPage);
                }
            };
            application.ModalPushed += (sender, e) =>
            {
                var stack = application.MainPage.Navigation.ModalStack;
                PageAppearance.Hide(stack.Count > 1 ? stack[stack.Count - 2] : application.MainPage);
                PageAppearance.ShowOnScreen(e.Modal);
            };
            application.ModalPopped += (sender, e) =>
            {
                PageAppearance.Hide(e.Modal);
                PageAppearance.Show(application.MainPage.Navigation.ModalStack.LastOrDefault() ?? application.MainPage);
            };
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_isStarted && _application != null)
            {
                _isStarted = true;
                _application.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_isPaused)
            {
                _isPaused = false;
                _application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            _isPaused = true;
            _application?.SendSleep();
        }

        /// <summary>
        /// Back goes to the top modal page (popped when it does not handle it) or to the main
        /// page; only when no page handles it does the activity finish.
        /// </summary>
        public override void OnBackPressed()
        {
            var mainPage = _application?.MainPage;
            var modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    mainPage.Navigation.PopModalAsync();
                }
                return;
            }
            if (mainPage == null || !mainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }
}

/*
 * Builds the practice-time bar chart and its tempo details from the summed practice repository.
 * LoadChartValues turns a calendar span into one bar per period, adding zero bars for periods with
 * no entries. LoadNewDataSource, ScrolledToLeftEnd and ScrolledToRightEnd use it to replace the
 * timeline or to extend it. They share _loadedPeriodStart and _loadedPeriodEnd and are kept from
 * overlapping by _isLoadingSpan. Each repository read resumes off the UI thread, so every change
 * to a bound property is sent back through Device.InvokeOnMainThreadAsync. The view ends the
 * loading state through DataSourceRenderedCommand once it has drawn the new bars.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Repositories;
using Welrazo.Strings;
using Welrazo.WelrazoCloud;
using FormsHelper.Mvvm;
using Shared.FilePicker.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeCharts
{
    /// <summary>
    /// View model of the practice charts page. The timeline shows the practice seconds of each
    /// period at the chosen resolution, one calendar span at a time (the hours of a day, the days
    /// of a month, the months of a year, the years of a decade); scrolling to the left end loads
    /// the span before. Tapping a bar shows the tempo details of that period.
    /// </summary>
    public class PracticeChartsViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared images are written under share_temp/charts, named by the current tick count.
        /// </summary>
        private const string ShareChartsTempRootSubDirectory = "charts";

        /// <summary>
        /// The repository and the period service are resolved in the constructor, while the other
        /// services are wrapped in thread-safe Lazy instances and resolved on first use.
        /// </summary>
        private readonly ISummedPracticeChartsRepository _summedPracticeChartsRepository;
        private readonly IDateTimePeriodService _dateTimePeriodService;
        /// <summary>
        /// Resolved the first time it is used, for example when the view first binds
        /// CloudLoggedUserCaption.
        /// </summary>
        private readonly Lazy<IWelrazoCloudBackupService> _welrazoCloudBackupService;
        private readonly Lazy<IToastDisplayer> _toastDisplayer;
        private readonly Lazy<IViewScreenshotTaker> _viewScreenshotTaker;
        private readonly Lazy<ILocalFileManager> _localFileManager;
        private readonly Lazy<IGenericTasksLauncher> _genericTasksLauncher;

        /// <summary>
        /// Starts at Day in the constructor and changes only in
        /// DateTimePeriodResolutionButtonTapped, which then reloads the whole timeline.
        /// </summary>
        private DateTimePeriodResolution _periodResolution;
        /// <summary>
        /// Inclusive start and exclusive end of the loaded timeline.
        /// </summary>
        private DateTime _loadedPeriodStart;
        /// <summary>
        /// Exclusive end of the loaded timeline. ScrolledToRightEnd loads newer spans only once
        /// this instant has passed.
        /// </summary>
        private DateTime _loadedPeriodEnd;
        /// <summary>
        /// Guard shared by LoadNewDataSource, ScrolledToLeftEnd, ScrolledToRightEnd and the
        /// resolution change. Each of them returns at once while it is set, and each load resets it
        /// in its finally block.
        /// </summary>
        private volatile bool _isLoadingSpan;
        /// <summary>
        /// Makes ShareCharts ignore further taps while a capture and share is in progress.
        /// </summary>
        private volatile bool _isInSharingProcess;

        private ObservableCollection<HorizontalBarChartValueViewModel> _chartsData;
        private HorizontalBarChartValueViewModel _selectedChartValue;
        private HorizontalBarChartValueViewModel _closestScrollableChartValue;
        private HorizontalBarChartValueViewModel _furthestScrollableChartValue;
        private List<VerticalDetailsBarChartViewModel> _chartsDetails;
        private bool _isLoadingNewDataSource;
        private bool _isDataSourceRendered;
        /// <summary>
        /// Off when the timeline is replaced or older bars are put in front, and on when newer bars
        /// are appended at the right end.
        /// </summary>
        private bool _isAutoScrollingAnimationEnabled;
        private bool _isWatermarkVisible;

        private IWelrazoCloudBackupService WelrazoCloudBackupService => _welrazoCloudBackupService.Value;
        private IToastDisplayer ToastDisplayer => _toastDisplayer.Value;
        private IViewScreenshotTaker ViewScreenshotTaker => _viewScreenshotTaker.Value;
        private ILocalFileManager LocalFileManager => _localFileManager.Value;
        private IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;

        #region Bindable properties

        public bool IsYearPeriodResolutionSelected => _periodResolution == DateTimePeriodResolution.Year;
        public bool IsMonthPeriodResolutionSelected => _periodResolution == DateTimePeriodResolution.Month;
        public bool IsDayPeriodResolutionSelected => _periodResolution == DateTimePeriodResolution.Day;
        public bool IsHoursPeriodResolutionSelected => _periodResolution == DateTimePeriodResolution.Hour;

        public ObservableCollection<HorizontalBarChartValueViewModel> ChartsData
        {
            get => _chartsData;
            set
            {
                _chartsData = value;
                OnPropertyChanged(nameof(ChartsData));
            }
        }

        public HorizontalBarChartValueViewModel SelectedChartValue
        {
            get => _selectedChartValue;
            set
            {
                _selectedChartValue = value;
                OnPropertyChanged(nameof(SelectedChartValue));
            }
        }

        /// <summary>
        /// The bar the chart scrolls to once its data source is rendered.
        /// </summary>
        public HorizontalBarChartValueViewModel ClosestScrollableChartValue
        {
            get => _closestScrollableChartValue;
            set
            {
                _closestScrollableChartValue = value;
                OnPropertyChanged(nameof(ClosestScrollableChartValue));
            }
        }

        /// <summary>
        /// The bar of the current period; the bars after it are future periods, which cannot be
        /// selected.
        /// </summary>
        public HorizontalBarChartValueViewModel FurthestScrollableChartValue
        {
            get => _furthestScrollableChartValue;
            set
            {
                _furthestScrollableChartValue = value;
                OnPropertyChanged(nameof(FurthestScrollableChartValue));
            }
        }

        public List<VerticalDetailsBarChartViewModel> ChartsDetails
        {
            get => _chartsDetails;
            set
            {
                _chartsDetails = value;
                OnPropertyChanged(nameof(ChartsDetails));
                OnPropertyChanged(nameof(HasDetailsData));
            }
        }

        /// <summary>
        /// False when there are no details and also when every details bar sums to 0. Because it is
        /// computed, the ChartsDetails setter raises its change.
        /// </summary>
        public bool HasDetailsData => _chartsDetails?.Any(d => d.Sum > 0) ?? false;

        public bool IsLoadingNewDataSource
        {
            get => _isLoadingNewDataSource;
            set
            {
                _isLoadingNewDataSource = value;
                OnPropertyChanged(nameof(IsLoadingNewDataSource));
            }
        }

        public bool IsDataSourceRendered
        {
            get => _isDataSourceRendered;
            set
            {
                _isDataSourceRendered = value;
                OnPropertyChanged(nameof(IsDataSourceRendered));
            }
        }

        public bool IsAutoScrollingAnimationEnabled
        {
            get => _isAutoScrollingAnimationEnabled;
            set
            {
                _isAutoScrollingAnimationEnabled = value;
                OnPropertyChanged(nameof(IsAutoScrollingAnimationEnabled));
            }
        }

        public bool IsWatermarkVisible
        {
            get => _isWatermarkVisible;
            set
            {
                _isWatermarkVisible = value;
                OnPropertyChanged(nameof(IsWatermarkVisible));
            }
        }

        /// <summary>
        /// Reading this resolves the lazy cloud service. TryConnectToCloud raises its change after
        /// a connection attempt, so a new sign-in shows up.
        /// </summary>
        public string CloudLoggedUserCaption => WelrazoCloudBackupService.WelrazoCloudLoggedUserEmail;

        public ICommand DateTimePeriodResolutionButtonTappedCommand { get; set; }
        public ICommand ChartValueTappedCommand { get; set; }
        public ICommand ScrolledToLeftEndCommand { get; set; }
        public ICommand ScrolledToRightEndCommand { get; set; }
        public ICommand DataSourceRenderedCommand { get; set; }
        public ICommand ShareChartsCommand { get; set; }
        public ICommand CloudBackupChartsCommand { get; set; }

        #endregion

        /// <summary>
        /// Dependencies are fetched from DependencyResolver rather than injected, so the page can
        /// create this view model without arguments.
        /// </summary>
        public PracticeChartsViewModel()
        {
            _summedPracticeChartsRepository = DependencyResolver.LocalGetSummedPracticeChartsRepository();
            _dateTimePeriodService = DependencyResolver.LocalGetDateTimePeriodService();
            _welrazoCloudBackupService = new Lazy<IWelrazoCloudBackupService>(() => DependencyResolver.LocalGetWelrazoCloudBackupService(), true);
            _toastDisplayer = new Lazy<IToastDisplayer>(() => DependencyResolver.GetToastDisplayer(), true);
            _viewScreenshotTaker = new Lazy<IViewScreenshotTaker>(() => DependencyResolver.GetViewScreenshotTaker(), true);
            _localFileManager = new Lazy<ILocalFileManager>(() => DependencyResolver.GetLocalFileManager(), true);
            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(() => DependencyResolver.GetGenericTasksLauncher(), true);

            // The first load shows the days of the current month.
            _periodResolution = DateTimePeriodResolution.Day;

            DateTimePeriodResolutionButtonTappedCommand = new DelegateCommand(DateTimePeriodResolutionButtonTapped);
            ChartValueTappedCommand = new DelegateCommand(ChartValueTapped);
            ScrolledToLeftEndCommand = new DelegateCommand(ScrolledToLeftEnd);
            ScrolledToRightEndCommand = new DelegateCommand(ScrolledToRightEnd);
            DataSourceRenderedCommand = new DelegateCommand(DataSourceRendered);
            ShareChartsCommand = new DelegateCommand(ShareCharts);
            CloudBackupChartsCommand = new DelegateCommand(CloudBackupCharts);
        }

        public Task OnHostPageAppearing()
        {
            // The timeline is built only when missing, as on first show or after
            // OnHostPageDisappearing cleared it.
            if (ChartsData == null || !ChartsData.Any())
            {
                return LoadNewDataSource();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing the data makes the next appearance read the charts again, with the practice
        /// time recorded meanwhile.
        /// </summary>
        public void OnHostPageDisappearing()
        {
            // A null ChartsData also makes both scroll-end handlers return until the timeline is
            // loaded again.
            ChartsData = null;
            ChartsDetails = null;
            SelectedChartValue = null;
            IsDataSourceRendered = false;
        }

        public void DisplayWelrazoCloudUserLogin()
        {
            ToastDisplayer.ShowToast($"{AppResources.Welcome}, {WelrazoCloudBackupService.WelrazoCloudLoggedUserEmail}.");
        }

        /// <summary>
        /// Returns true when the user is signed in to Welrazo Cloud; otherwise the service shows
        /// the error or opens the sign-in page, which returns to the charts afterwards.
        /// </summary>
        public async Task<bool> TryConnectToCloud()
        {
            // The origin value tells the service where the sign-in flow came from.
            bool isConnected = await WelrazoCloudBackupService.TryConnectToCloudInDialogAsync(RecentWelrazoCloudLogInOrigin.PracticeCharts);
            OnPropertyChanged(nameof(CloudLoggedUserCaption));
            return isConnected;
        }

        #region Timeline

        /// <summary>
        /// Returns the first instant of the span that holds the date. At Year resolution this is
        /// the decade, so a year ending in 7 goes back seven years. At Month resolution it is the
        /// year, and at Day resolution the month. Hour and any other resolution fall to the
        /// default, which gives that day's midnight.
        /// </summary>
        private static DateTime GetSpanStart(DateTime date, DateTimePeriodResolution resolution)
        {
            switch (resolution)
            {
                case DateTimePeriodResolution.Year:
                    return new DateTime(date.Year - date.Year % 10, 1, 1);
                case DateTimePeriodResolution.Month:
                    return new DateTime(date.Year, 1, 1);
                case DateTimePeriodResolution.Day:
                    return new DateTime(date.Year, date.Month, 1);
                default:
                    return date.Date;
            }
        }

        /// <summary>
        /// Expects a span start from GetSpanStart and returns the start of the following span,
        /// which serves as the exclusive end of the given one. Adding one month to the first of a
        /// month always lands on the first of the next month.
        /// </summary>
        private static DateTime GetNextSpanStart(DateTime spanStart, DateTimePeriodResolution resolution)
        {
            switch (resolution)
            {
                case DateTimePeriodResolution.Year:
                    return spanStart.AddYears(10);
                case DateTimePeriodResolution.Month:
                    return spanStart.AddYears(1);
                case DateTimePeriodResolution.Day:
                    return spanStart.AddMonths(1);
                default:
                    return spanStart.AddDays(1);
            }
        }

        /// <summary>
        /// Reads the practice seconds of every period from start (inclusive) to end (exclusive),
        /// summing the stored entries by their period prefix; periods with no entry get 0.
        /// </summary>
        private async Task<List<HorizontalBarChartValueViewModel>> LoadChartValues(DateTime start, DateTime end)
        {
            // Both bounds are turned into period strings at the current resolution. The lower one
            // is shifted down by one period below because the repository also excludes its lower
            // bound.
            string lowerPeriodInclusive = start.AsPeriodString(_periodResolution);
            string upperPeriodExclusive = end.AsPeriodString(_periodResolution);
            // Stored entries can carry a longer period string than the current resolution. Cutting
            // each one to this length groups them under the period of the bar they belong to.
            int periodLength = _dateTimePeriodService.DeterminePeriodStringProperLength(_periodResolution);

            // Both repository bounds are exclusive.
            var entries = await _summedPracticeChartsRepository.SelectSummedPracticeChartsEntries(
                _dateTimePeriodService.AddValueToPeriod(lowerPeriodInclusive, -1), upperPeriodExclusive).ConfigureAwait(false);

            // The groups are sorted by their period string, and each group's sums are added up
            // into one bar.
            var values = entries
                .GroupBy(e => e.EntryPeriodDate.Substring(0, periodLength))
                .OrderBy(g => g.Key)
                .Select(g => new HorizontalBarChartValueViewModel(g.Key, g.Sum(e => e.Sum)));

            // Periods inside the bounds that have no group get a zero bar, so the list has exactly
            // one bar for each period of the span.
            return _dateTimePeriodService.FillDiscontinuousPeriodCollection(
                values, lowerPeriodInclusive, upperPeriodExclusive, v => v.Key, period => new HorizontalBarChartValueViewModel(period, 0)).ToList();
        }

        /// <summary>
        /// Bars are scaled against the highest value, so the tallest bar has a ScaledValue of 1.
        /// </summary>
        private static void FitChartValues(IEnumerable<HorizontalBarChartValueViewModel> chartValues)
        {
            // DefaultIfEmpty makes an empty collection give 0 instead of throwing, and a maximum
            // of 0 sets every scale to 0. Example: values 30, 120 and 60 give a maximum of 120, so
            // every bar gets FitViewScale 1/120.
            int maxValue = chartValues.Select(v => v.Value).DefaultIfEmpty(0).Max();
            foreach (var chartValue in chartValues)
            {
                chartValue.FitViewScale = maxValue > 0 ? 1d / maxValue : 0d;
            }
        }

        /// <summary>
        /// Returns null when no bar has the period string of now, for example when the given values
        /// cover only older periods.
        /// </summary>
        private HorizontalBarChartValueViewModel FindCurrentPeriodValue(IEnumerable<HorizontalBarChartValueViewModel> chartValues)
        {
            string currentPeriod = DateTime.Now.AsPeriodString(_periodResolution);
            return chartValues.FirstOrDefault(v => v.Key == currentPeriod);
        }

        /// <summary>
        /// Replaces the timeline with the span holding now, selecting the current period.
        /// </summary>
        private async Task LoadNewDataSource()
        {
            // A call made while another span load runs is dropped, not queued.
            if (_isLoadingSpan) return;
            _isLoadingSpan = true;

            try
            {
                // Hides the chart behind the loading state. IsDataSourceRendered stays false until
                // the view calls DataSourceRenderedCommand.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    IsLoadingNewDataSource = true;
                    IsDataSourceRendered = false;
                    IsAutoScrollingAnimationEnabled = false;
                });

                // Example at Day resolution: start is midnight on the first of the current month,
                // and end is the first of the next month.
                var start = GetSpanStart(DateTime.Now, _periodResolution);
                var end = GetNextSpanStart(start, _periodResolution);
                // ConfigureAwait(false) lets the loading and scaling run off the UI thread. That
                // is why the bound properties below are set through InvokeOnMainThreadAsync.
                var chartValues = await LoadChartValues(start, end).ConfigureAwait(false);
                FitChartValues(chartValues);
                var currentPeriodValue = FindCurrentPeriodValue(chartValues);

                // The bounds change only after the values have loaded, so a failed load leaves the
                // scroll handlers working on the previous span.
                _loadedPeriodStart = start;
                _loadedPeriodEnd = end;

                // The current period becomes the right scroll limit, the scroll target and the
                // selection before the new collection replaces the old one.
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    FurthestScrollableChartValue = currentPeriodValue;
                    ClosestScrollableChartValue = currentPeriodValue;
                    SelectedChartValue = currentPeriodValue;
                    ChartsData = new ObservableCollection<HorizontalBarChartValueViewModel>(chartValues);
                });

                // When the current period has no bar, the details are cleared, because
                // LoadChartsDetails treats null that way.
                await LoadChartsDetails(currentPeriodValue).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are only logged. The finally block still frees _isLoadingSpan, so a later
                // appearance or tap can try again.
                await ex.LogException("PracticeCharts").ConfigureAwait(false);
            }
            finally
            {
                _isLoadingSpan = false;
            }
        }

        /// <summary>
        /// Runs as an async void command handler, so every exception has to be caught inside it.
        /// </summary>
        private async void ScrolledToLeftEnd(object obj)
        {
            if (_isLoadingSpan || ChartsData == null) return;
            _isLoadingSpan = true;

            try
            {
                // The older span ends where the loaded timeline starts. One tick earlier falls
                // inside the previous span. At Month resolution, for example, it lands in the year
                // before, so that whole year is loaded.
                var end = _loadedPeriodStart;
                var start = GetSpanStart(end.AddTicks(-1), _periodResolution);
                var olderValues = await LoadChartValues(start, end).ConfigureAwait(false);

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // The bar that was first stays in view while the older span is put before it.
                    IsAutoScrollingAnimationEnabled = false;
                    var previousFirstValue = ChartsData.FirstOrDefault();
                    // Inserting at index 0 from the last item backwards keeps the oldest bar
                    // first. Each Insert raises its own collection change.
                    for (int i = olderValues.Count - 1; i >= 0; i--)
                    {
                        ChartsData.Insert(0, olderValues[i]);
                    }
                    // All bars are scaled again, because the older span may hold a higher value
                    // than any bar already shown.
                    FitChartValues(ChartsData);
                    // Pointing the scroll target at the former first bar keeps the view where the
                    // user was.
                    ClosestScrollableChartValue = previousFirstValue;
                });

                // Moved only after the bars are in the collection, so a failure before this leaves
                // the start where it was.
                _loadedPeriodStart = start;
            }
            catch (Exception ex)
            {
                await ex.LogException("PracticeCharts").ConfigureAwait(false);
            }
            finally
            {
                _isLoadingSpan = false;
            }
        }

        /// <summary>
        /// The right end is the current span. If the page has stayed open past its end (after
        /// midnight, for example), the spans up to now are added.
        /// </summary>
        private async void ScrolledToRightEnd(object obj)
        {
            // While the loaded end is still in the future, the current span is already shown and
            // there is nothing to add.
            if (_isLoadingSpan || ChartsData == null || _loadedPeriodEnd > DateTime.Now) return;
            _isLoadingSpan = true;

            try
            {
                var start = _loadedPeriodEnd;
                // The new end is the end of the span holding now. This can add several spans at
                // once; at Hour resolution, a page left open over two midnights gains two days.
                var end = GetNextSpanStart(GetSpanStart(DateTime.Now, _periodResolution), _periodResolution);
                var newerValues = await LoadChartValues(start, end).ConfigureAwait(false);
                // The current period lies in the newly added bars, so the right scroll limit and
                // the scroll target move forward to it.
                var currentPeriodValue = FindCurrentPeriodValue(newerValues);

                await Device.InvokeOnMainThreadAsync(() =>
                {
                    // Appending at the right end scrolls with animation, unlike a fresh load or
                    // prepending.
                    IsAutoScrollingAnimationEnabled = true;
                    foreach (var newerValue in newerValues)
                    {
                        ChartsData.Add(newerValue);
                    }
                    FitChartValues(ChartsData);
                    FurthestScrollableChartValue = currentPeriodValue;
                    ClosestScrollableChartValue = currentPeriodValue;
                });

                // Moved only after the bars are appended, for the same reason as
                // _loadedPeriodStart on the left.
                _loadedPeriodEnd = end;
            }
            catch (Exception ex)
            {
                await ex.LogException("PracticeCharts").ConfigureAwait(false);
            }
            finally
            {
                _isLoadingSpan = false;
            }
        }

        /// <summary>
        /// Called by the view once the bars are drawn. It ends the loading state that
        /// LoadNewDataSource started.
        /// </summary>
        private void DataSourceRendered(object obj)
        {
            IsLoadingNewDataSource = false;
            IsDataSourceRendered = true;
        }

        private async void DateTimePeriodResolutionButtonTapped(object obj)
        {
            DateTimePeriodResolution resolution;
            // The command parameter is one of four fixed strings from the view. Any other value,
            // null included, returns without a change.
            switch (obj as string)
            {
                case "YEARS": resolution = DateTimePeriodResolution.Year; break;
                case "MONTHS": resolution = DateTimePeriodResolution.Month; break;
                case "DAYS": resolution = DateTimePeriodResolution.Day; break;
                case "HOURS": resolution = DateTimePeriodResolution.Hour; break;
                default: return;
            }

            // A tap on the current resolution, or one made during a span load, is ignored, and the
            // resolution stays as it was.
            if (resolution == _periodResolution || _isLoadingSpan) return;

            _periodResolution = resolution;
            // The four selection flags are computed from _periodResolution, so each change has to
            // be raised by hand.
            OnPropertyChanged(nameof(IsYearPeriodResolutionSelected));
            OnPropertyChanged(nameof(IsMonthPeriodResolutionSelected));
            OnPropertyChanged(nameof(IsDayPeriodResolutionSelected));
            OnPropertyChanged(nameof(IsHoursPeriodResolutionSelected));

            await LoadNewDataSource();
        }

        #endregion

        #region Details

        /// <summary>
        /// Only a bar view model is accepted as the parameter. The selection changes at once, and
        /// the details follow when they have loaded.
        /// </summary>
        private async void ChartValueTapped(object obj)
        {
            if (obj is HorizontalBarChartValueViewModel tappedChartValue)
            {
                SelectedChartValue = tappedChartValue;
                await LoadChartsDetails(tappedChartValue);
            }
        }

        /// <summary>
        /// Reads every stored entry of the period; the details chart adds their tempo ranges up.
        /// </summary>
        private async Task LoadChartsDetails(HorizontalBarChartValueViewModel chartValue)
        {
            // A null bar clears the details chart instead of querying the repository.
            if (chartValue == null)
            {
                await Device.InvokeOnMainThreadAsync(() => ChartsDetails = null);
                return;
            }

            // Entries are looked up by the bar's period string.
            var entries = await _summedPracticeChartsRepository.SelectSummedPracticeChartsEntriesDetailsForPeriod(chartValue.Key).ConfigureAwait(false);
            var chartsDetails = entries.Select(e => new VerticalDetailsBarChartViewModel(e)).ToList();

            await Device.InvokeOnMainThreadAsync(() => ChartsDetails = chartsDetails);
        }

        #endregion

        #region Cloud and sharing

        /// <summary>
        /// The timeline is reloaded after synchronising so that synced entries show up. If a span
        /// load is already running, the reload is dropped.
        /// </summary>
        private async void CloudBackupCharts(object obj)
        {
            await WelrazoCloudBackupService.SynchronizePracticeChartsAsync();
            await LoadNewDataSource();
        }

        /// <summary>
        /// The parameter is the page's scroll view; its content (timeline, summary and details)
        /// is captured with the watermark shown and shared as a PNG.
        /// </summary>
        private async void ShareCharts(object obj)
        {
            // Returns unless the parameter is a ScrollView with content and no share is already
            // running.
            if (_isInSharingProcess || !(obj is ScrollView scrollView) || scrollView.Content == null) return;

            try
            {
                _isInSharingProcess = true;
                // The capture gets the app's background colour from the MetronomeBackground
                // resource.
                var backgroundColor = (Color)Application.Current.Resources["MetronomeBackground"];
                // This path is relative to the internal temp storage, and the share call gets the
                // same relative path.
                var rootDirectory = $"share_temp/{ShareChartsTempRootSubDirectory}";
                // Naming the file by tick count gives each share its own file.
                var targetFileName = $"{DateTime.Now.Ticks}.png";
                byte[] screenshotData = null;

                // The delay lets the layout render the watermark before the capture.
                await Device.InvokeOnMainThreadAsync(() => IsWatermarkVisible = true);
                await Task.Delay(500);
                // The capture reads the view, so it runs on the main thread.
                await Device.InvokeOnMainThreadAsync(() => screenshotData = ViewScreenshotTaker.TakeScreenshot(scrollView.Content, backgroundColor));
                // The watermark is hidden right after the capture, so it shows only for the delay
                // and the capture.
                await Device.InvokeOnMainThreadAsync(() => IsWatermarkVisible = false);

                // An empty capture is treated as a failure, so the catch block logs it and shows
                // the toast.
                if (screenshotData == null || screenshotData.Length == 0)
                {
                    throw new Exception("Charts screenshot is empty.");
                }

                // The directory is created before the file is written into it.
                await LocalFileManager.CreateInternalTempDirectoryIfNotExistsAsync(rootDirectory);
                await LocalFileManager.WriteInternalTempBinaryFileAsync(rootDirectory, targetFileName, screenshotData);

                // The file is shared with MIME type image/png.
                GenericTasksLauncher.ShareTempFilesTask("Welrazo", "image/png", new List<string> { Path.Combine(rootDirectory, targetFileName) });
            }
            catch (Exception ex)
            {
                // Hides the watermark again in case the failure happened between showing it and
                // the normal hide.
                await Device.InvokeOnMainThreadAsync(() => IsWatermarkVisible = false);
                await ex.LogException("SharePracticeCharts");
                ToastDisplayer.ShowToast("Share unavailable.");
            }
            finally
            {
                // Reset whether or not the share succeeded, so the next tap can share again.
                _isInSharingProcess = false;
            }
        }

        #endregion
    }
}

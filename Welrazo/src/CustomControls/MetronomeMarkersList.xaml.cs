/*
 * A side-panel control that lists the markers of the bound metronome and slides sideways to open
 * and close. When CurrentMetronome changes, the marker collection is refilled from the new model
 * and HasMarkers is re-announced. Tapping the header toggles the panel. Tapping a marker passes it
 * to the externally bound MarkerTappedCommand and then closes the panel. Any size change with
 * nonzero dimensions snaps the panel back to closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ImageButton = FormsHelper.Controls.ImageButton;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeMarkersList : ContentView
    {
        /// <summary>
        /// The callback runs on propertyChanging and reads only newValue. A null model, or one
        /// whose MetronomeMarkers is null, leaves the previous list untouched.
        /// </summary>
        public static BindableProperty CurrentMetronomeProperty = BindableProperty.Create("CurrentMetronome",
            typeof(MetronomeModel), typeof(MetronomeMarkersList), null, BindingMode.OneWay,
            propertyChanging: OnCurrentMetronomeChanging);

        public static BindableProperty MarkerTappedCommandProperty =
            BindableProperty.Create("MarkerTappedCommand", typeof(System.Windows.Input.ICommand),
                typeof(MetronomeMarkersList), null, BindingMode.OneWay);


        /// <summary>
        /// Set only after an animation finishes, so a tap during the 250 ms slide still sees the
        /// previous state.
        /// </summary>
        private bool _isOpened;
        private ImageSource _openImage;
        private ImageSource _closeImage;

        /// <summary>
        /// Computed with no notification of its own, so OnCurrentMetronomeChanging raises it
        /// explicitly after refilling.
        /// </summary>
        public bool HasMarkers => MetronomeMarkers != null && MetronomeMarkers.Any();

        private bool _isAudioTrack;
        private ObservableCollection<MetronomeMarkerModel> _metronomeMarkers;

        public ObservableCollection<MetronomeMarkerModel> MetronomeMarkers
        {
            get => _metronomeMarkers;
            set
            {
                _metronomeMarkers = value;
                OnPropertyChanged(nameof(MetronomeMarkers));
            }
        }

        public MetronomeModel CurrentMetronome
        {
            get => (MetronomeModel) GetValue(CurrentMetronomeProperty);
            set => SetValue(CurrentMetronomeProperty, value);
        }

        public System.Windows.Input.ICommand MarkerTappedCommand
        {
            get => (System.Windows.Input.ICommand) GetValue(MarkerTappedCommandProperty);
            set => SetValue(MarkerTappedCommandProperty, value);
        }

        public bool IsAudioTrack
        {
            get => _isAudioTrack;
            set
            {
                _isAudioTrack = value;
                OnPropertyChanged(nameof(IsAudioTrack));
            }
        }

        public System.Windows.Input.ICommand MarkerTappedLocalCommand { get; set; }
        public System.Windows.Input.ICommand MarkersHeaderTappedCommand { get; set; }

        public MetronomeMarkersList()
        {
            InitializeComponent();

            MarkersHeaderTappedCommand = new DelegateCommand(MarkersHeaderTapped);
            MarkerTappedLocalCommand = new DelegateCommand(MarkerTappedLocal);
            _isOpened = false;
            _openImage = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_arrow_left.png"));
            _closeImage = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_arrow_right.png"));
            // Points the inner grid's bindings at this control's own properties and commands.
            GridRoot.BindingContext = this;
        }

        private async void ContentView_SizeChanged(object sender, EventArgs e)
        {
            // Skips the zero-size layout passes; closing resets the horizontal translation to 0.
            if (Width > 0 && Height > 0)
            {
                await CloseSidePanel();
            }
        }

        private async void MarkerTappedLocal(object obj)
        {
            // Forwards first, null-safe, so the outer handler runs even if the panel stays open.
            MarkerTappedCommand?.Execute(obj);
            if (_isOpened)
                await CloseSidePanel();
        }

        private async void MarkersHeaderTapped(object obj)
        {
            if (!_isOpened)
                await OpenSidePanel();
            else
                await CloseSidePanel();
        }

        /// <summary>
        /// Translates X to 65 minus Width, e.g. Width 300 gives -235, over 250 ms. The state and
        /// icon change only after the slide completes.
        /// </summary>
        private async Task OpenSidePanel()
        {
            //Animation slide
            await this.TranslateTo(0 - this.Width + 65, 0, 250, Easing.CubicInOut);
            _isOpened = true;
            BtnOpenClose.Image = _closeImage as FileImageSource;
        }

        private async Task CloseSidePanel()
        {
            await this.TranslateTo(0, 0, 250, Easing.CubicInOut);
            _isOpened = false;
            BtnOpenClose.Image = _openImage as FileImageSource;
        }

        private static void OnCurrentMetronomeChanging(BindableObject bindable, Object oldValue, Object newValue)
        {
            var control = bindable as MetronomeMarkersList;

            if (control != null)
            {
                var metronomeModelValue = newValue as MetronomeModel;
                if (metronomeModelValue?.MetronomeMarkers != null)
                {
                    // Created lazily on the first model that has markers.
                    if (control.MetronomeMarkers == null)
                        control.MetronomeMarkers = new ObservableCollection<MetronomeMarkerModel>();

                    // Clearing and re-adding keeps the same collection instance, so bound views
                    // update through collection-change events.
                    control.MetronomeMarkers.Clear();
                    // Set before the markers are added, so the flag matches the incoming model.
                    control.IsAudioTrack = metronomeModelValue.IsAudioTrack();

                    foreach (var metronomeMarkerModel in metronomeModelValue.MetronomeMarkers)
                    {
                        control.MetronomeMarkers.Add(metronomeMarkerModel);
                    }

                    control.OnPropertyChanged(nameof(control.HasMarkers));
                }
            }
        }
    }
}

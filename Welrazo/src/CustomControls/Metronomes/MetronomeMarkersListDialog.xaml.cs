/*
 * Keeps a local copy of the current metronome's markers for the list and rebuilds it each time
 * CurrentMetronome changes. Taps in the list go through MarkerTappedLocalCommand, which forwards
 * the marker to the host's command and then closes. HasMarkers and IsAudioTrack are plain
 * properties, so changes to them are announced by hand through OnPropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welrazo.Models;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.Metronomes
{
    /// <summary>
    /// Slide-in list of the current metronome's markers. Tapping a marker hands it to
    /// MarkerTappedCommand and closes the dialog.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeMarkersListDialog : AnimatedDialogBase
    {
        public static readonly BindableProperty CurrentMetronomeProperty = BindableProperty.Create(nameof(CurrentMetronome),
            typeof(MetronomeModel), typeof(MetronomeMarkersListDialog), null, BindingMode.OneWay,
            propertyChanged: OnCurrentMetronomeChanged);

        public static readonly BindableProperty MarkerTappedCommandProperty = BindableProperty.Create(nameof(MarkerTappedCommand),
            typeof(ICommand), typeof(MetronomeMarkersListDialog), null, BindingMode.OneWay);

        private bool _isAudioTrack;

        public MetronomeModel CurrentMetronome
        {
            get => (MetronomeModel)GetValue(CurrentMetronomeProperty);
            set => SetValue(CurrentMetronomeProperty, value);
        }

        public ICommand MarkerTappedCommand
        {
            get => (ICommand)GetValue(MarkerTappedCommandProperty);
            set => SetValue(MarkerTappedCommandProperty, value);
        }

        /// <summary>
        /// The same instance lasts for the dialog's lifetime; only its contents are replaced, so
        /// the list's binding never has to be re-pointed.
        /// </summary>
        public ObservableCollection<MetronomeMarkerModel> MetronomeMarkers { get; }

        /// <summary>
        /// Computed on each read, and the collection's own change events do not raise it, so
        /// OnCurrentMetronomeChanged raises it after refilling.
        /// </summary>
        public bool HasMarkers => MetronomeMarkers.Any();

        public bool IsAudioTrack
        {
            get => _isAudioTrack;
            set
            {
                _isAudioTrack = value;
                OnPropertyChanged();
            }
        }

        public ICommand MarkerTappedLocalCommand { get; }

        public MetronomeMarkersListDialog() : base(HideDirection.Right)
        {
            InitializeComponent();

            MetronomeMarkers = new ObservableCollection<MetronomeMarkerModel>();
            MarkerTappedLocalCommand = new DelegateCommand(MarkerTappedLocal);
            // The list binds to this dialog, while the dialog's own context stays with the host
            // page for CurrentMetronome and MarkerTappedCommand.
            GridRoot.BindingContext = this;
        }

        /// <summary>
        /// The host's command runs before the close starts; a missing command still closes the
        /// dialog.
        /// </summary>
        private async void MarkerTappedLocal(object marker)
        {
            MarkerTappedCommand?.Execute(marker);
            await CloseDialog(300);
        }

        private async void OnDialogCloseTapped(object sender, EventArgs e)
        {
            await CloseDialog(300);
        }

        /// <summary>
        /// IsAudioTrack is set before the markers, because the row converter reads it to show bar
        /// numbers or times.
        /// </summary>
        private static void OnCurrentMetronomeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var dialog = (MetronomeMarkersListDialog)bindable;
            var metronome = newValue as MetronomeModel;

            // Cleared first so that markers of an earlier metronome never remain; with a null
            // metronome, the list ends empty and IsAudioTrack is false.
            dialog.MetronomeMarkers.Clear();
            dialog.IsAudioTrack = metronome?.IsAudioTrack() ?? false;

            // Copies the marker references in the metronome's own order; later changes to that
            // metronome's list show up only once a different metronome is set and this handler
            // runs again.
            foreach (var marker in metronome?.MetronomeMarkers ?? Enumerable.Empty<MetronomeMarkerModel>())
            {
                dialog.MetronomeMarkers.Add(marker);
            }

            // Raised once after all the adds, rather than once per add.
            dialog.OnPropertyChanged(nameof(HasMarkers));
        }
    }
}

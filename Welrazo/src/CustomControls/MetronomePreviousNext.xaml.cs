/*
 * A Xamarin.Forms view that exposes a playlist, a current metronome and five commands as bindable
 * properties, so a parent page can bind them to its own view model. Its XAML layout root binds to
 * the view itself. Whenever the current metronome changes, the view calls WrapScrollTo on
 * LvMetronomes to center that item, with animation.
 */
using FormsHelper.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomePreviousNext : ContentView
    {
        /// <summary>
        /// OneWay binding: values flow from the source into this view, and edits made here are not
        /// written back.
        /// </summary>
        public static readonly BindableProperty PlaylistProperty =
            BindableProperty.Create("Playlist", typeof(Models.PlaylistModel), typeof(MetronomePreviousNext), default(Models.PlaylistModel), BindingMode.OneWay);

        public Models.PlaylistModel Playlist
        {
            get { return (Models.PlaylistModel)GetValue(PlaylistProperty); }
            set
            {
                // SetValue already raises the bindable property change. The explicit call also
                // runs the override below, with CallerMemberName supplying "Playlist".
                SetValue(PlaylistProperty, value); OnPropertyChanged();
            }
        }

        public static readonly BindableProperty CurrentMetronomeProperty =
            BindableProperty.Create("CurrentMetronome", typeof(Models.MetronomeModel), typeof(MetronomePreviousNext), default(Models.MetronomeModel), BindingMode.OneWay);

        public Models.MetronomeModel CurrentMetronome
        {
            get { return
                (Models.MetronomeModel)GetValue(CurrentMetronomeProperty); }
            set
            {
                // Here CallerMemberName supplies "CurrentMetronome", which matches the check in
                // OnPropertyChanged and triggers the scroll.
                SetValue(CurrentMetronomeProperty, value); OnPropertyChanged();
            }
        }

        /// <summary>
        /// None of the five command properties is used in this class. The XAML, which binds to this
        /// view, picks them up through the layout root.
        /// </summary>
        public static readonly BindableProperty MetronomeTappedCommandProperty =
            BindableProperty.Create("MetronomeTappedCommand", typeof(ICommand), typeof(MetronomePreviousNext), default(ICommand), BindingMode.OneWay);

        public ICommand MetronomeTappedCommand
        {
            get { return (ICommand)GetValue(MetronomeTappedCommandProperty); }
            set { SetValue(MetronomeTappedCommandProperty, value); }
        }

        public static readonly BindableProperty PreviousMetronomeTappedCommandProperty =
            BindableProperty.Create("PreviousMetronomeTappedCommand", typeof(ICommand), typeof(MetronomePreviousNext), default(ICommand), BindingMode.OneWay);

        public ICommand PreviousMetronomeTappedCommand
        {
            get { return (ICommand)GetValue(PreviousMetronomeTappedCommandProperty); }
            set { SetValue(PreviousMetronomeTappedCommandProperty, value); }
        }

        public static readonly BindableProperty RewindTappedCommandProperty =
           BindableProperty.Create("RewindTappedCommand", typeof(ICommand), typeof(MetronomePreviousNext), default(ICommand), BindingMode.OneWay);

        public ICommand RewindTappedCommand
        {
            get { return (ICommand)GetValue(RewindTappedCommandProperty); }
            set { SetValue(RewindTappedCommandProperty, value); }
        }

        public static readonly BindableProperty NextMetronomeTappedCommandProperty =
            BindableProperty.Create("NextMetronomeTappedCommand", typeof(ICommand), typeof(MetronomePreviousNext), default(ICommand), BindingMode.OneWay);

        public ICommand NextMetronomeTappedCommand
        {
            get { return (ICommand)GetValue(NextMetronomeTappedCommandProperty); }
            set { SetValue(NextMetronomeTappedCommandProperty, value); }
        }
        public static readonly BindableProperty FastForwardTappedCommandProperty =
            BindableProperty.Create("FastForwardTappedCommand", typeof(ICommand), typeof(MetronomePreviousNext), default(ICommand), BindingMode.OneWay);

        public ICommand FastForwardTappedCommand
        {
            get { return (ICommand)GetValue(FastForwardTappedCommandProperty); }
            set { SetValue(FastForwardTappedCommandProperty, value); }
        }

        public MetronomePreviousNext()
        {
            InitializeComponent();

            // Only the inner root gets this view as its context. The view's own BindingContext is
            // still inherited, so a page's bindings to Playlist or the commands resolve against
            // the page's view model.
            LayoutRoot.BindingContext = this;
        }

        /// <summary>
        /// Runs both for CLR setter calls and for changes made through SetValue or a binding, so
        /// the scroll follows every update to CurrentMetronome.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only CurrentMetronome changes cause a scroll. A new Playlist does not re-center the
            // list.
            if (propertyName == nameof(CurrentMetronome))
            {
                LvMetronomes.WrapScrollTo(CurrentMetronome, ScrollToPosition.Center, true);
            }
        }
    }
}

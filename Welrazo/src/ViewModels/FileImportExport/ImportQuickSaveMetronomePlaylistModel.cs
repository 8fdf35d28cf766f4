/*
 * Wraps one playlist as a selectable row in an import list, tracking whether the user toggled it
 * and the row color that shows it.
 */
namespace Welrazo.ViewModels.FileImportExport
{
    using global::FormsHelper.Mvvm;
    using Welrazo.Strings;
    using Welrazo.Models;
    using Xamarin.Forms;

    public class ImportQuickSaveMetronomePlaylistModel :
        ViewModelBase
    {
        private PlaylistModel _playlist;
        private bool _isMarkedForSelection;
        private Color _listRowBackgroundColor;

        public ImportQuickSaveMetronomePlaylistModel(PlaylistModel playlist)
        {
            _playlist = playlist;
        }

        public PlaylistModel Playlist => _playlist;

        /// <summary>
        /// Read-only to bindings; only TapForSelection changes it.
        /// </summary>
        public bool IsTappedForSelection => _isMarkedForSelection;

        public Color ListRowBackgroundColor
        {
            get => _listRowBackgroundColor;
            set
            {
                _listRowBackgroundColor = value;
                OnPropertyChanged(nameof(ListRowBackgroundColor));
            }
        }

        /// <summary>
        /// Falls back to 0 when the playlist or its track count is null.
        /// </summary>
        public string PlaylistTrackCountString =>
            $"{AppResources.PlaylistMetronomesDescriptionString} {Playlist?.TrackCount ?? 0}";

        /// <summary>
        /// Each call flips the selection and recolors the row: a first tap selects it with the
        /// PrimaryDark resource color, and a second tap makes it transparent again.
        /// </summary>
        public void TapForSelection()
        {
            _isMarkedForSelection = !_isMarkedForSelection;
            OnPropertyChanged(nameof(IsTappedForSelection));

            if (_isMarkedForSelection)
            {
                ListRowBackgroundColor = (Color)Application.Current.Resources["PrimaryDark"];
            }
            else
            {
                ListRowBackgroundColor = Color.Transparent;
            }
        }
    }
}

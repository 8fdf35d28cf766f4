using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels
{
    /// <summary>
    /// One playlist row of the playlist selector dialog.
    /// </summary>
    public class PlaylistSelectorDialogPlaylistViewModel : ViewModelBase
    {
        private bool _isSelected;

        public PlaylistModel Playlist { get; }

        public string Name => Playlist.Name;

        public string Description => $"{AppResources.PlaylistMetronomesDescriptionString} {Playlist.TrackCount}";

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(ListRowBackgroundColor));
            }
        }

        /// <summary>
        /// A selected row is highlighted in the primary dark colour.
        /// </summary>
        public Color ListRowBackgroundColor => IsSelected ? (Color)Application.Current.Resources["PrimaryDark"] : Color.Transparent;

        public PlaylistSelectorDialogPlaylistViewModel(PlaylistModel playlist)
        {
            Playlist = playlist;
        }
    }
}

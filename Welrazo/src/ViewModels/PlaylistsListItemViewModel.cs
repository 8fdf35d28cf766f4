using System.Windows.Input;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels
{
    /// <summary>
    /// One row of the playlists tab. The row's context actions run the tab's commands with this
    /// row as their parameter.
    /// </summary>
    public class PlaylistsListItemViewModel : ViewModelBase
    {
        private readonly PlaylistsViewModel _parentViewModel;

        public PlaylistModel Playlist { get; }

        public string PlaylistTrackCountString => $"{AppResources.PlaylistMetronomesDescriptionString} {Playlist.TrackCount}";

        public ICommand EditPlaylistCommand => _parentViewModel.EditPlaylistCommand;

        public ICommand DeletePlaylistCommand => _parentViewModel.DeletePlaylistCommand;

        public ICommand ShareMetronomesCommand => _parentViewModel.ShareMetronomesCommand;

        public ICommand ExportMetronomesCommand => _parentViewModel.ExportMetronomesCommand;

        public PlaylistsListItemViewModel(PlaylistModel playlist, PlaylistsViewModel parentViewModel)
        {
            Playlist = playlist;
            _parentViewModel = parentViewModel;
        }
    }
}

/*
 * Shows a playlist as a list of metronome groups and adds imported metronomes to it. The
 * constructor reads the stored metronomes of a saved playlist and wraps each one in a group that
 * gets this view model. HideOtherGroups and UntapOtherGroups clear the expanded and reorder marks
 * on every group except one. AddImportedMetronome checks the licence cap and stores the playlist
 * first if needed. Only then does it link the new metronome, update the track count and append a
 * group, so the list changes only after those database calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.PlaylistEditing
{
    /// <summary>
    /// The grouped playlist editor: each metronome is a group whose rows are its sequences or its
    /// markers. Editing a row is handed to the page through the two dialog request events. The
    /// licence caps the number of metronomes.
    /// </summary>
    public class AddEditPlaylistPageViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Resolved once in the constructor and read again on every import, so the limits in force
        /// at import time apply.
        /// </summary>
        private readonly ILicenseManager _licenseManager;
        private bool _isInReorderMode;

        #endregion

        #region Events

        public event EventHandler<MetronomeListItemViewModel> OnShowEditMarkerDialogRequest;
        public event EventHandler<MetronomeListItemViewModel> OnShowEditMetronomeSequenceDialogRequest;

        #endregion

        #region Properties

        public PlaylistModel PlaylistModel { get; }

        public ObservableCollection<MetronomeListGroupViewModel> Metronomes { get; }

        /// <summary>
        /// Writes straight into the model and notifies bindings, but does not save anything;
        /// AddImportedMetronome follows it with UpdatePlaylist.
        /// </summary>
        public int PlaylistTrackCount
        {
            get => PlaylistModel.TrackCount;
            set
            {
                PlaylistModel.TrackCount = value;
                OnPropertyChanged(nameof(PlaylistTrackCount));
            }
        }

        public bool IsInReorderMode
        {
            get => _isInReorderMode;
            set
            {
                _isInReorderMode = value;
                OnPropertyChanged(nameof(IsInReorderMode));
            }
        }

        /// <summary>
        /// Worked out from the groups' IsExpanded flags on each read; gives null when no group is
        /// expanded or the list is empty.
        /// </summary>
        public MetronomeListGroupViewModel ExpandedMetronome => Metronomes.FirstOrDefault(m => m.IsExpanded);

        /// <summary>
        /// False for an empty list; true as soon as one group is expanded or marked for reorder.
        /// </summary>
        public bool IsAnyGroupOpenedOrTappedForReorder => Metronomes.Any(m => m.IsExpanded || m.IsMarkedForReorder);

        #endregion

        #region Constructor

        /// <summary>
        /// A null playlist starts a new one, stored once it gets its first metronome.
        /// </summary>
        public AddEditPlaylistPageViewModel(PlaylistModel playlist)
        {
            _licenseManager = DependencyResolver.LocalGetLicenseManager();

            // A new playlist gets an empty metronome list so the Select below and the Add during
            // import have a list to work on.
            PlaylistModel = playlist ?? new PlaylistModel { Metronomes = new List<MetronomeModel>() };

            // Only a stored playlist has a positive Id; this fills PlaylistModel.Metronomes and
            // must happen before the groups are built from it.
            if (PlaylistModel.Id > 0)
            {
                StaticValues.Database.SelectPlaylistMetronomes(PlaylistModel);
            }

            Metronomes = new ObservableCollection<MetronomeListGroupViewModel>(
                PlaylistModel.Metronomes.Select(m => new MetronomeListGroupViewModel(m, this)));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// exceptGroup is left untouched; passing null collapses every expanded group.
        /// </summary>
        public void HideOtherGroups(MetronomeListGroupViewModel exceptGroup)
        {
            foreach (var group in Metronomes.Where(m => m != exceptGroup && m.IsExpanded))
            {
                group.HideGroup();
            }
        }

        /// <summary>
        /// Calls TapForReorder on every marked group except exceptGroup, leaving that group's mark
        /// as it is.
        /// </summary>
        public void UntapOtherGroups(MetronomeListGroupViewModel exceptGroup)
        {
            foreach (var group in Metronomes.Where(m => m != exceptGroup && m.IsMarkedForReorder))
            {
                group.TapForReorder();
            }
        }

        /// <summary>
        /// The licence caps the metronomes of all playlists together.
        /// </summary>
        public async Task AddImportedMetronome(ExportMetronomeModel exportedMetronome)
        {
            // Counts all metronomes in the database, not only this playlist's; with a cap of 10
            // and 10 stored, the import is refused and nothing is changed.
            if (StaticValues.Database.SelectAllMetronomes().Count >= _licenseManager.GetCurrentLicenseLimits().MaxTotalMetronomesCount)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature);
                return;
            }

            var metronome = PlaylistsViewModel.CreateMetronomeModel(exportedMetronome);
            // A blank name is replaced before the playlist is written, so it is never stored
            // without a name.
            if (string.IsNullOrWhiteSpace(PlaylistModel.Name))
            {
                PlaylistModel.Name = AppResources.UnnamedPlaylist;
            }

            // Puts the playlist in the database first, so InsertMetronomeToPlaylist below has a
            // stored playlist to link to.
            if (PlaylistModel.Id > 0)
            {
                StaticValues.Database.UpdatePlaylist(PlaylistModel);
            }
            else
            {
                PlaylistModel.TrackCount = PlaylistModel.Metronomes.Count;
                StaticValues.Database.InsertPlaylistWithMetronomes(PlaylistModel);
            }

            // Zero-based slot at the end: with 3 groups shown the new metronome gets position 3.
            metronome.PositionOnPlaylist = Metronomes.Count;
            StaticValues.Database.InsertMetronomeToPlaylist(metronome, PlaylistModel);
            PlaylistModel.Metronomes.Add(metronome);
            // Set through the property so bindings see the new count, then saved by the
            // UpdatePlaylist that follows.
            PlaylistTrackCount = PlaylistModel.Metronomes.Count;
            StaticValues.Database.UpdatePlaylist(PlaylistModel);

            Metronomes.Add(new MetronomeListGroupViewModel(metronome, this));
        }

        #endregion
    }
}

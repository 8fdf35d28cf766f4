using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Models;
using Welrazo.Strings;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.PlaylistEditing
{
    /// <summary>
    /// The grouped playlist editor: each metronome is a group whose rows are its sequences or its
    /// markers. Editing a row is handed to the page through the two dialog request events. The
    /// licence caps the number of metronomes and of sequences per metronome.
    /// </summary>
    public class AddEditPlaylistPageViewModel : ViewModelBase
    {
        #region Fields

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

        public string PlaylistName
        {
            get => PlaylistModel.Name;
            set
            {
                PlaylistModel.Name = value;

                // A blank name is kept in memory only.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    SavePlaylist();
                }

                OnPropertyChanged(nameof(PlaylistName));
            }
        }

        public int PlaylistTrackCount
        {
            get => PlaylistModel.TrackCount;
            set
            {
                PlaylistModel.TrackCount = value;
                OnPropertyChanged(nameof(PlaylistTrackCount));
            }
        }

        public bool HasRecords => Metronomes.Any();

        public bool CanAddAudioTrack => !IsInReorderMode && _licenseManager.GetCurrentLicenseLimits().HasFeature(ProductFeatures.AudioTrackSupport);

        public bool IsInReorderMode
        {
            get => _isInReorderMode;
            set
            {
                _isInReorderMode = value;
                OnPropertyChanged(nameof(IsInReorderMode));
                OnPropertyChanged(nameof(CanAddAudioTrack));
            }
        }

        public MetronomeListGroupViewModel ExpandedMetronome => Metronomes.FirstOrDefault(m => m.IsExpanded);

        public bool IsAnyGroupOpenedOrTappedForReorder => Metronomes.Any(m => m.IsExpanded || m.IsMarkedForReorder);

        public ICommand ItemTappedCommand { get; }
        public ICommand AddEntityCommand { get; }
        public ICommand AddAudioTrackCommand { get; }
        public ICommand MoveUpCommand { get; }
        public ICommand MoveDownCommand { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// A null playlist starts a new one, stored once it gets a name or its first metronome.
        /// </summary>
        public AddEditPlaylistPageViewModel(PlaylistModel playlist)
        {
            _licenseManager = DependencyResolver.LocalGetLicenseManager();

            PlaylistModel = playlist ?? new PlaylistModel { Metronomes = new List<MetronomeModel>() };

            if (PlaylistModel.Id > 0)
            {
                StaticValues.Database.SelectPlaylistMetronomes(PlaylistModel);
            }

            Metronomes = new ObservableCollection<MetronomeListGroupViewModel>(
                PlaylistModel.Metronomes.Select(m => new MetronomeListGroupViewModel(m, this)));

            ItemTappedCommand = new DelegateCommand(ItemTapped);
            AddEntityCommand = new DelegateCommand(AddEntity);
            AddAudioTrackCommand = new DelegateCommand(AddAudioTrack);
            MoveUpCommand = new DelegateCommand(o => MoveMarkedMetronome(-1));
            MoveDownCommand = new DelegateCommand(o => MoveMarkedMetronome(1));
        }

        #endregion

        #region Public methods

        public void HideOtherGroups(MetronomeListGroupViewModel exceptGroup)
        {
            foreach (var group in Metronomes.Where(m => m != exceptGroup && m.IsExpanded))
            {
                group.HideGroup();
            }
        }

        public void UntapOtherGroups(MetronomeListGroupViewModel exceptGroup)
        {
            foreach (var group in Metronomes.Where(m => m != exceptGroup && m.IsMarkedForReorder))
            {
                group.TapForReorder();
            }
        }

        public async Task AddImportedMetronome(ExportMetronomeModel exportedMetronome)
        {
            if (await CheckMetronomesCountLimit())
            {
                AddMetronome(PlaylistsViewModel.CreateMetronomeModel(exportedMetronome));
            }
        }

        #endregion

        #region Commands handling

        /// <summary>
        /// A tapped row opens its edit dialog; in reorder mode a tapped metronome is marked for
        /// moving.
        /// </summary>
        private void ItemTapped(object item)
        {
            if (item is MetronomeListItemViewModel listItem)
            {
                if (listItem.IsContainingMarker)
                {
                    OnShowEditMarkerDialogRequest?.Invoke(this, listItem);
                }
                else
                {
                    OnShowEditMetronomeSequenceDialogRequest?.Invoke(this, listItem);
                }
            }
            else if (item is MetronomeListGroupViewModel group && IsInReorderMode)
            {
                UntapOtherGroups(group);
                group.TapForReorder();
            }
        }

        /// <summary>
        /// Adds a sequence or marker to the expanded metronome, whichever it shows, and opens its
        /// dialog; with nothing expanded, adds a metronome.
        /// </summary>
        private async void AddEntity(object obj)
        {
            var expandedMetronome = ExpandedMetronome;

            if (expandedMetronome == null)
            {
                if (await CheckMetronomesCountLimit())
                {
                    AddMetronome(new MetronomeModel
                    {
                        Name = AppResources.UnnamedMetronome,
                        MetronomeSequences = new List<MetronomeSequenceModel>(),
                        MetronomeMarkers = new List<MetronomeMarkerModel>()
                    });
                }
            }
            else if (expandedMetronome.HasSequencesSelected)
            {
                var limits = _licenseManager.GetCurrentLicenseLimits();
                if (expandedMetronome.MetronomeSequences.Count >= limits.MaxSequencesCountInMetronome)
                {
                    await ShowMissingLicenseDialog();
                    return;
                }

                var last = expandedMetronome.MetronomeSequences.LastOrDefault();
                expandedMetronome.AddSequence(new MetronomeSequenceModel
                {
                    Tempo = last?.Tempo ?? 120,
                    MeterNumerator = last?.MeterNumerator ?? 4,
                    MeterDenominator = last?.MeterDenominator ?? 4,
                    BeatPattern = last?.BeatPattern,
                    LoopCount = 1
                });
                expandedMetronome.RefreshSequenceBarNumbers();
                OnShowEditMetronomeSequenceDialogRequest?.Invoke(this, expandedMetronome.Last());
            }
            else if (expandedMetronome.HasMarkersSelected)
            {
                expandedMetronome.AddNewMarker();
                OnShowEditMarkerDialogRequest?.Invoke(this, expandedMetronome.Last());
            }
        }

        private async void AddAudioTrack(object obj)
        {
            if (CanAddAudioTrack && await CheckMetronomesCountLimit())
            {
                var metronome = await PlaylistEditorViewModel.PickAudioTrackMetronomeAsync();
                if (metronome != null)
                {
                    AddMetronome(metronome);
                }
            }
        }

        /// <summary>
        /// Moves the metronome marked in reorder mode one place up (-1) or down (1).
        /// </summary>
        private void MoveMarkedMetronome(int offset)
        {
            var marked = Metronomes.FirstOrDefault(m => m.IsMarkedForReorder);
            if (marked == null)
            {
                return;
            }

            var newIndex = Metronomes.IndexOf(marked) + offset;
            if (newIndex >= 0 && newIndex < Metronomes.Count)
            {
                Metronomes.Move(Metronomes.IndexOf(marked), newIndex);

                for (var i = 0; i < Metronomes.Count; i++)
                {
                    Metronomes[i].MetronomeModel.PositionOnPlaylist = i;
                    StaticValues.Database.UpdateMetronome(Metronomes[i].MetronomeModel);
                }
            }
        }

        #endregion

        #region Private methods

        private void AddMetronome(MetronomeModel metronome)
        {
            if (string.IsNullOrWhiteSpace(PlaylistModel.Name))
            {
                PlaylistModel.Name = AppResources.UnnamedPlaylist;
                OnPropertyChanged(nameof(PlaylistName));
            }

            SavePlaylist();

            metronome.PositionOnPlaylist = Metronomes.Count;
            StaticValues.Database.InsertMetronomeToPlaylist(metronome, PlaylistModel);
            PlaylistModel.Metronomes.Add(metronome);
            PlaylistTrackCount = PlaylistModel.Metronomes.Count;
            StaticValues.Database.UpdatePlaylist(PlaylistModel);

            Metronomes.Add(new MetronomeListGroupViewModel(metronome, this));
            OnPropertyChanged(nameof(HasRecords));
        }

        private void SavePlaylist()
        {
            if (PlaylistModel.Id > 0)
            {
                StaticValues.Database.UpdatePlaylist(PlaylistModel);
            }
            else
            {
                PlaylistModel.TrackCount = PlaylistModel.Metronomes.Count;
                StaticValues.Database.InsertPlaylistWithMetronomes(PlaylistModel);
            }
        }

        /// <summary>
        /// The licence caps the metronomes of all playlists together.
        /// </summary>
        private async Task<bool> CheckMetronomesCountLimit()
        {
            if (StaticValues.Database.SelectAllMetronomes().Count >= _licenseManager.GetCurrentLicenseLimits().MaxTotalMetronomesCount)
            {
                await ShowMissingLicenseDialog();
                return false;
            }

            return true;
        }

        private Task ShowMissingLicenseDialog()
        {
            return DialogHelpers.ShowSimpleMessageDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature);
        }

        #endregion
    }
}

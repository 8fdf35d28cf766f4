/*
 * Wraps one MetronomeModel as an entry in an export list, exposing its name, sequence count, type
 * flags and contents, and whether it is selected for export. Selection follows one rule kept in
 * the IsSelectedForExport setter: a metronome with an audio track cannot be selected in Share mode
 * or when it is a practice loop, and an attempt shows a toast instead. Changing ExportMode
 * recomputes the selection through that same setter, as do the constructor and the tap handler, so
 * each path applies the rule.
 */
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Mvvm;
using System.Collections.Generic;
using Welrazo.Strings;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;
using Welrazo.Enums;

namespace Welrazo.ViewModels
{
    public class ExportMetronomeViewModel : ViewModelBase
    {
        private MetronomeModel _metronomeModel;
        private IToastDisplayer _toastDisplayer;

        private bool _isSelectedForExport;

        // playlist transfer mode or share mode
        private ExportPlaylistMode _exportMode;

        public MetronomeModel MetronomeModel { get => _metronomeModel; }
        public bool IsSelectedForExport
        {
            get => _isSelectedForExport;
            set
            {
                if (HasAudioTrack)
                {
                    // For example, an audio-track metronome in Transfer mode can be selected, but
                    // the same metronome as a practice loop, or in Share mode, is forced to false
                    // and the toast appears.
                    if (_exportMode == ExportPlaylistMode.Share || IsPracticeLoop)
                    {
                        DependencyResolver.GetToastDisplayer().ShowToast(AppResources.CannotShareAudioTrackMetronomes);
                        _isSelectedForExport = false;
                    }
                    else
                    {
                        _isSelectedForExport = value;
                    }
                }
                else
                {
                    _isSelectedForExport = value;
                }

                // A rejected selection still raises the notification, so a control that was just
                // ticked snaps back to false.
                OnPropertyChanged(nameof(IsSelectedForExport));
            }
        }

        public ExportPlaylistMode ExportMode
        {
            get => _exportMode;

            set
            {
                _exportMode = value;
                // Transfer presets every entry to selected and Share presets only entries without
                // an audio track; a Share entry with an audio track is set to false, and that
                // assignment also passes through the setter's rule and shows the toast.
                if ((_exportMode == ExportPlaylistMode.Transfer)
                    || ((_exportMode == ExportPlaylistMode.Share) && !HasAudioTrack))
                { IsSelectedForExport = true; }
                else
                { IsSelectedForExport = false; }
                OnPropertyChanged(nameof(ExportMode));
            }
        }

        public string MetronomeName
        {
            get => _metronomeModel.Name;

            set
            {
                // Writes go straight into the wrapped model, which is the same instance passed to
                // the constructor.
                _metronomeModel.Name = value;
                OnPropertyChanged(nameof(MetronomeName));
            }
        }
        public int MetronomeSequencesCount
        {
            get => _metronomeModel.SequenceCount;

            set
            {
                _metronomeModel.SequenceCount = value;
                OnPropertyChanged(nameof(MetronomeSequencesCount));
            }
        }
        public bool IsMetronome { get => _metronomeModel.MetronomeType == Enums.MetronomeType.Metronome; }
        public bool IsAudioTrack { get => _metronomeModel.MetronomeType == Enums.MetronomeType.AudioTrack; }
        public bool IsAudioTrackMetronome { get => _metronomeModel.MetronomeType == Enums.MetronomeType.AudioTrackMetronome; }
        public bool IsPracticeLoop { get => _metronomeModel.MetronomeType == Enums.MetronomeType.PracticeLoop; }
        /// <summary>
        /// Computed by the model on each read, and it drives both selection rules above.
        /// </summary>
        public bool HasAudioTrack { get => _metronomeModel.HasAudioTrack(); }

        public List<MetronomeSequenceModel> MetronomeSequences { get => _metronomeModel.MetronomeSequences; }
        public List<MetronomeMarkerModel> MetronomeMarkers { get => _metronomeModel.MetronomeMarkers; }



        public ExportMetronomeViewModel(MetronomeModel metronome)
        {
            _metronomeModel = metronome;
            _toastDisplayer = DependencyResolver.GetToastDisplayer();

            // Going through the setter means the audio-track rule runs here too, while the export
            // mode still holds its default value, so an entry can start deselected with a toast.
            IsSelectedForExport = true; // always preset for export

        }

        private void MetronomeTappedForExport(object obj)
        {
            // Toggles through the setter so the audio-track rule still applies.
            IsSelectedForExport = !IsSelectedForExport;
        }

        public override string ToString()
        {
            // On iOS the localized loading text is returned instead of the default type name;
            // other platforms keep the base ToString.
            if (Device.RuntimePlatform == Device.iOS)
            {
                return AppResources.Loading;
            }

            return base.ToString();
        }
    }
}

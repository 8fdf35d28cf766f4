/*
 * Holds the editable audio-track metronome settings for one metronome in the playlist editor. One
 * constructor starts from defaults (volumes 100, both balances centered, looping and custom flags
 * off, count-in and offset 0); the other copies a stored settings model and keeps its Id. Balances
 * are stored as the MetronomeSoundBalance enum but exposed as ints for binding, and CreateModel
 * packs every current value into a new model. Two commands talk to the rest of the app through
 * MessagingCenter: one requests the frames-offset setup, the other deletes the attached audio file
 * after confirmation and clears the metronome's audio data in the database.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Mvvm;
using Shared.FilePicker.Interfaces;
using System;
using System.Windows.Input;

namespace Welrazo.ViewModels.PlaylistEditor
{
    public class AudioTrackMetronomeSettingsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Resolved on first use of LocalFileManager, which only happens when DetachAudioTrack
        /// deletes a file.
        /// </summary>
        private readonly Lazy<ILocalFileManager> _localFileManager;

		/// <summary>
		/// Metronome that owns the audio track; DetachAudioTrack changes it and writes it to the
		/// database.
		/// </summary>
		private MetronomeModel _sourceMetronome;

        /// <summary>
        /// Written as Id into every model from CreateModel; it comes from the source model, or is 0
        /// for new settings.
        /// </summary>
        private int _sourceSettingsModelId;


		private bool _isLooped;
		private int _countInBars;
		private int _audioTrackFramesOffset;
		private bool _isUsingCustomMetronomeVolume;
        private bool _isUsingCustomMetronomeBalance;
		private int _audioTrackVolume;
		private int _metronomeVolume;
		private MetronomeSoundBalance _audioTrackBalance;
		private MetronomeSoundBalance _metronomeSoundBalance;

		#endregion

		#region Properties

		public bool IsLooped
		{
			get { return _isLooped; }
			set
			{
				_isLooped = value;
				OnPropertyChanged("IsLooped");
			}
		}

		public int CountInBars
		{
			get { return _countInBars; }
			set
			{
				_countInBars = value;
				OnPropertyChanged("CountInBars");
			}
		}

		public int AudioTrackFramesOffset
		{
			get { return _audioTrackFramesOffset; }
			set
			{
				_audioTrackFramesOffset = value;
				OnPropertyChanged("AudioTrackFramesOffset");
			}
		}

		public bool IsUsingCustomMetronomeVolume
		{
			get { return _isUsingCustomMetronomeVolume; }
			set
			{
				_isUsingCustomMetronomeVolume = value;
				OnPropertyChanged("IsUsingCustomMetronomeVolume");
			}
		}

        public bool IsUsingCustomMetronomeBalance
        {
            get { return _isUsingCustomMetronomeBalance; }
            set
            {
                _isUsingCustomMetronomeBalance = value;
                OnPropertyChanged("IsUsingCustomMetronomeBalance");
            }
        }

        public int AudioTrackVolume
		{
			get { return _audioTrackVolume; }
			set
			{
				_audioTrackVolume = value;
				OnPropertyChanged("AudioTrackVolume");
			}
		}

		public int MetronomeVolume
		{
			get { return _metronomeVolume; }
			set
			{
				_metronomeVolume = value;
				OnPropertyChanged("MetronomeVolume");
			}
		}

		/// <summary>
		/// The int is cast straight to the enum, and CreateModel casts it back, e.g. setting 2
		/// stores (MetronomeSoundBalance)2 and the model receives 2.
		/// </summary>
		public int AudioTrackBalance
		{
			get { return (int)_audioTrackBalance; }
			set
			{
				_audioTrackBalance = (MetronomeSoundBalance)value;
				OnPropertyChanged("AudioTrackBalance");
			}
		}

		public int MetronomeSoundBalance
		{
			get { return (int)_metronomeSoundBalance; }
			set
			{
				_metronomeSoundBalance = (MetronomeSoundBalance)value;
				OnPropertyChanged("MetronomeSoundBalance");
			}
		}


        private ILocalFileManager LocalFileManager { get { return _localFileManager.Value; } }

        public ICommand SetupFramesOffsetCommand { get; set; }
        public ICommand DetachAudioTrackCommand { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Defaults used when the metronome has no stored settings yet.
		/// </summary>
		public AudioTrackMetronomeSettingsViewModel(MetronomeModel sourceMetronome)
		{
            _localFileManager = new Lazy<ILocalFileManager>(() => DependencyResolver.GetLocalFileManager());

            _sourceMetronome = sourceMetronome;

            // NOTE: This is a new settings model, so the ID is always 0 here
            _sourceSettingsModelId = 0;

            _isLooped = false;
            _countInBars = 0;
            _audioTrackFramesOffset = 0;
            _isUsingCustomMetronomeVolume = false;
            _isUsingCustomMetronomeBalance = false;
            _audioTrackVolume = 100;
            _metronomeVolume = 100;
            _audioTrackBalance = Welrazo.Enums.MetronomeSoundBalance.Center;
            _metronomeSoundBalance = Welrazo.Enums.MetronomeSoundBalance.Center;

            SetupCommands();
        }

        /// <summary>
        /// Copies every stored value, casting the model's int balances to the enum.
        /// </summary>
        public AudioTrackMetronomeSettingsViewModel(MetronomeModel sourceMetronome,
            AudioTrackMetronomeSettingsModel audioTrackMetronomeSettingsModel)
        {
            _localFileManager = new Lazy<ILocalFileManager>(() => DependencyResolver.GetLocalFileManager());

            _sourceMetronome = sourceMetronome;

            _sourceSettingsModelId = audioTrackMetronomeSettingsModel.Id;

            _isLooped = audioTrackMetronomeSettingsModel.IsLooped;
            _countInBars = audioTrackMetronomeSettingsModel.CountInBars;
            _audioTrackFramesOffset = audioTrackMetronomeSettingsModel.AudioTrackFramesOffset;
            _isUsingCustomMetronomeVolume = audioTrackMetronomeSettingsModel.IsUsingCustomMetronomeVolume;
            _isUsingCustomMetronomeBalance = audioTrackMetronomeSettingsModel.IsUsingCustomMetronomeBalance;
            _audioTrackVolume = audioTrackMetronomeSettingsModel.AudioTrackVolume;
            _metronomeVolume = audioTrackMetronomeSettingsModel.MetronomeVolume;
            _audioTrackBalance = (MetronomeSoundBalance)audioTrackMetronomeSettingsModel.AudioTrackBalance;
            _metronomeSoundBalance = (MetronomeSoundBalance)audioTrackMetronomeSettingsModel.MetronomeSoundBalance;

            SetupCommands();
        }

		#endregion

        #region Private methods

        private void SetupCommands()
		{
			SetupFramesOffsetCommand = new DelegateCommand(method: SetupFramesOffset);
			DetachAudioTrackCommand = new DelegateCommand(method: DetachAudioTrack);
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Builds a new model from the fields on each call, so changes to the returned object do
		/// not affect this view model.
		/// </summary>
		public AudioTrackMetronomeSettingsModel CreateModel()
		{
			return new AudioTrackMetronomeSettingsModel()
			{
                Id = _sourceSettingsModelId,
				IsLooped = _isLooped,
				CountInBars = _countInBars,
				AudioTrackFramesOffset = _audioTrackFramesOffset,
				IsUsingCustomMetronomeVolume = _isUsingCustomMetronomeVolume,
                IsUsingCustomMetronomeBalance = _isUsingCustomMetronomeBalance,
                AudioTrackVolume = _audioTrackVolume,
				MetronomeVolume = _metronomeVolume,
				AudioTrackBalance = (int)_audioTrackBalance,
				MetronomeSoundBalance = (int)_metronomeSoundBalance,
			};
		}

		#endregion

		#region Events Handling

		/// <summary>
		/// Only sends a message; a subscriber registered for this sender type and message text
		/// performs the setup.
		/// </summary>
		private void SetupFramesOffset(object obj)
		{
			Xamarin.Forms.MessagingCenter.Send(this, "OnPlaylistEditorAudioTrackMetronomeSetupFramesOffsetTapped");
		}

        /// <summary>
        /// Nothing changes if the user declines. The file is deleted only when the metronome
        /// reports an audio track, but the path and settings are cleared and the database is
        /// updated in either case.
        /// </summary>
        private async void DetachAudioTrack(object obj)
        {
            bool confirmAction = await DialogHelpers.ShowYesNoMessageDialog(Welrazo.Strings.AppResources.AreYouSure,
                Welrazo.Strings.AppResources.AreYouSureDeleteAudioTrackFile);
            if (confirmAction)
            {
                if (_sourceMetronome.HasAudioTrack())
                {
                    await LocalFileManager.DeleteFileAsync(_sourceMetronome.AudioTrackFullPath);
                }

                _sourceMetronome.AudioTrackFullPath = null;
                _sourceMetronome.AudioTrackMetronomeSettings = null;

                // The metronome row is updated before its settings are deleted, and the finishing
                // message is sent only after both calls.
                StaticValues.Database.UpdateMetronome(_sourceMetronome);
                StaticValues.Database.DeleteAudioTrackMetronomeSettings(_sourceMetronome);

                Xamarin.Forms.MessagingCenter.Send(this, "OnPlaylistEditorAudioTrackMetronomeDetachingFinished");
        }
        }

		#endregion
	}
}

/*
 * Drives a record player for either an Android directory-browser file or an iOS picked file; the
 * chosen constructor sets exactly one of them. Player actions are not carried out here: each
 * command sends a MessagingCenter message to the media player view. A failure while sending falls
 * back to InitializationError, which shows an error and leaves the page. Every player command also
 * resets a shared tick counter, which a background loop started by ViewTapped uses to hide the
 * control panel after a period without interaction.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.ApplicationPages.RecordsBrowsing;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Models;
using Xamarin.Forms;

namespace Welrazo.ViewModels.RecordsBrowsing
{
	public class RecordPlayerViewModel : ViewModelBase
	{
		#region Private Members

		/// <summary>
		/// Number of 250 ms ticks the control panel stays visible without interaction; 25 × 250 ms
		/// is about 6.25 seconds.
		/// </summary>
		private const int ControlPanelVisibilityRefreshLoops = 25;

		private INavigation _navigation;
		private DirectoryBrowserFile _androidFileToPlay;
		private FileData _iosFileToPlay;
		private bool _isControlPanelVisible;
		private bool _isPlaying;
		private int _playerPosition;
		private int _recordLength;
		private double _playbackSpeed;
		/// <summary>
		/// Shared between the commands, which reset it to 0, and the background hide loop, which
		/// increments it. It is volatile so the loop sees resets made on other threads.
		/// </summary>
		private volatile int _controlPanelVisibilityTicks;

		#endregion

		#region Public Properties

		/// <summary>
		/// These URI parts come from the configured recording path and are all null when no path is
		/// configured.
		/// </summary>
		public string Authority => StaticValues.Settings.RecordingPathUri?.Authority;

		public string EncodedAuthority => StaticValues.Settings.RecordingPathUri?.EncodedAuthority;

		public string EncodedFragment => StaticValues.Settings.RecordingPathUri?.EncodedFragment;

		public string EncodedPath => StaticValues.Settings.RecordingPathUri?.EncodedPath;

		public string Path => StaticValues.Settings.RecordingPathUri?.Path;

		public string Scheme => StaticValues.Settings.RecordingPathUri?.Scheme;

		/// <summary>
		/// Prefers the Android file's name and falls back to the iOS file name.
		/// </summary>
		public string MediaFileName => _androidFileToPlay?.Name ?? _iosFileToPlay?.FileName;

		public long? MediaFileId => _androidFileToPlay?.FileId;

		public string MediaFileNSUrl => _iosFileToPlay?.FullPath;

		/// <summary>
		/// Always false for an iOS file, since only the Android file's MIME type is checked.
		/// </summary>
		public bool IsAudioFile => _androidFileToPlay?.MimeType.Contains("audio") ?? false;

		public bool CanDeleteRecord => Xamarin.Forms.Device.RuntimePlatform != Device.iOS;

		public bool IsControlPanelVisible
		{
			get => _isControlPanelVisible;
			set
			{
				_isControlPanelVisible = value;
				OnPropertyChanged(nameof(IsControlPanelVisible));
			}
		}

		public bool IsPlaying
		{
			get => _isPlaying;
			set
			{
				_isPlaying = value;
				OnPropertyChanged(nameof(IsPlaying));
			}
		}

		public int PlayerPosition
		{
			get => _playerPosition;
			set
			{
				_playerPosition = value;
				OnPropertyChanged(nameof(PlayerPosition));
			}
		}

		public int RecordLength
		{
			get => _recordLength;
			set
			{
				_recordLength = value;
				OnPropertyChanged(nameof(RecordLength));
			}
		}

		/// <summary>
		/// Clamps to the range 0.2 to 2.0; for example, 2.3 becomes 2.0 and 0.1 becomes 0.2. The
		/// change is notified even when the value was clamped.
		/// </summary>
		public double PlaybackSpeed
		{
			get => _playbackSpeed;
			set
			{
				if (value > 2.0)
					_playbackSpeed = 2.0;
				else if (value < 0.2)
					_playbackSpeed = 0.2;
				else
					_playbackSpeed = value;

				OnPropertyChanged(nameof(PlaybackSpeed));
			}
		}

		public ICommand PlayerRewindCommand { get; set; }

		public ICommand PlayerForwardCommand { get; set; }

		public ICommand PlayerPlayStopCommand { get; set; }

		public ICommand IncreasePlaybackSpeedCommand { get; set; }

		public ICommand DecreasePlaybackSpeedCommand { get; set; }

		public ICommand ViewTappedCommand { get; set; }

		public ICommand SliderTappedCommand { get; set; }

		public ICommand InitializationErrorCommand { get; set; }

		public ICommand PlaybackSpeedUnavailableErrorCommand { get; set; }

		public ICommand GoBackCommand { get; set; }

		public ICommand ShareRecordCommand { get; set; }

		public ICommand DeleteRecordCommand { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Starts at normal speed with the control panel hidden, and creates the commands here so
		/// they exist before the view binds.
		/// </summary>
		public RecordPlayerViewModel(INavigation navigation, DirectoryBrowserFile androidFileToPlay)
		{
			_navigation = navigation;
			_androidFileToPlay = androidFileToPlay;
			PlaybackSpeed = 1.0;
			IsControlPanelVisible = false;
			InitializeCommands();
		}

		public RecordPlayerViewModel(INavigation navigation, FileData iosFileToPlay)
		{
			_navigation = navigation;
			_iosFileToPlay = iosFileToPlay;
			PlaybackSpeed = 1.0;
			IsControlPanelVisible = false;
			InitializeCommands();
		}

		private void InitializeCommands()
		{
			PlayerRewindCommand = new DelegateCommand(PlayerRewind);
			PlayerForwardCommand = new DelegateCommand(PlayerForward);
			PlayerPlayStopCommand = new DelegateCommand(PlayerPlayStop);
			IncreasePlaybackSpeedCommand = new DelegateCommand(IncreasePlaybackSpeed);
			DecreasePlaybackSpeedCommand = new DelegateCommand(DecreasePlaybackSpeed);
			InitializationErrorCommand = new DelegateCommand(InitializationError);
			PlaybackSpeedUnavailableErrorCommand = new DelegateCommand(PlaybackSpeedUnavailableError);
			ViewTappedCommand = new DelegateCommand(ViewTapped);
			SliderTappedCommand = new DelegateCommand(SliderTapped);
			GoBackCommand = new DelegateCommand(GoBack);
			ShareRecordCommand = new DelegateCommand(ShareRecord);
			DeleteRecordCommand = new DelegateCommand(DeleteRecord);
		}

		#endregion

		#region Private Functions

		private void PlayerRewind(object obj)
		{
			try
			{
				_controlPanelVisibilityTicks = 0;
				// Sends 3 as the message payload; resetting the ticks first keeps the control
				// panel open for another full period.
				MessagingCenter.Send<ViewModelBase, int>(this, "OnMediaPlayerRewind", 3);
			}
			catch (Exception)
			{
				InitializationError(null);
			}
		}

		private void PlayerForward(object obj)
		{
			try
			{
				_controlPanelVisibilityTicks = 0;
				MessagingCenter.Send<ViewModelBase, int>(this, "OnMediaPlayerForward", 3);
			}
			catch (Exception)
			{
				InitializationError(null);
			}
		}

		private void PlayerPlayStop(object obj)
		{
			try
			{
				_controlPanelVisibilityTicks = 0;
				MessagingCenter.Send<ViewModelBase>(this, "OnMediaPlayerPlayStop");
			}
			catch (Exception)
			{
				InitializationError(null);
			}
		}

		private void IncreasePlaybackSpeed(object obj)
		{
			try
			{
				_controlPanelVisibilityTicks = 0;
				// The 0.05 step is only sent as the message payload; this method does not change
				// PlaybackSpeed itself.
				MessagingCenter.Send<ViewModelBase, double>(this, "OnMediaPlayerIncreasePlaybackSpeed", 0.05);
			}
			catch (Exception)
			{
				InitializationError(null);
			}
		}

		private void DecreasePlaybackSpeed(object obj)
		{
			try
			{
				_controlPanelVisibilityTicks = 0;
				MessagingCenter.Send<ViewModelBase, double>(this, "OnMediaPlayerDecreasePlaybackSpeed", 0.05);
			}
			catch (Exception)
			{
				InitializationError(null);
			}
		}

		/// <summary>
		/// When the panel is hidden, shows it and starts a loop that adds a tick every 250 ms until
		/// 25 accumulate, then hides it. Any command that resets the ticks to 0 restarts the count,
		/// so pressing a button at tick 20 keeps the panel up for another 25 ticks. When the panel
		/// is visible, hides it at once and sets the ticks to the limit so the running loop exits
		/// at its next check.
		/// </summary>
		private void ViewTapped(object obj)
		{
			_controlPanelVisibilityTicks = 0;
			if (!IsControlPanelVisible)
			{
				IsControlPanelVisible = true;
				Task.Run(async () =>
				{
					while (_controlPanelVisibilityTicks < ControlPanelVisibilityRefreshLoops)
					{
						await Task.Delay(250);
						_controlPanelVisibilityTicks += 1;
					}
					// Runs on a thread-pool thread, so this change notification is raised off the
					// UI thread.
					IsControlPanelVisible = false;
				});
			}
			else
			{
				IsControlPanelVisible = false;
				_controlPanelVisibilityTicks = ControlPanelVisibilityRefreshLoops;
			}
		}

		private void SliderTapped(object param)
		{
			try
			{
				_controlPanelVisibilityTicks = 0;
				// Accepts integer or decimal text; "42.7" fails the integer parse and is truncated
				// to 42. Text that parses as neither sends nothing. A null parameter throws inside
				// the try and so ends in the error dialog.
				if (int.TryParse(param.ToString(), out var desiredPosition))
				{
					MessagingCenter.Send<ViewModelBase, int>(this, "OnMediaPlayerSeek", desiredPosition);
				}
				else if (double.TryParse(param.ToString(), out var desiredPositionDouble))
				{
					MessagingCenter.Send<ViewModelBase, int>(this, "OnMediaPlayerSeek", (int)desiredPositionDouble);
				}
			}
			catch (Exception)
			{
				InitializationError(null);
			}
		}

		/// <summary>
		/// Pops this page first. On iOS it then reopens the video picker; if a file is picked it
		/// pushes a new player for it, and cancelling leaves the user on the previous page.
		/// </summary>
		private async void GoBack(object obj)
		{
			await _navigation.PopAsync();

			if (Device.RuntimePlatform == Device.iOS)
			{
				FileData selectedFile = await DependencyResolver.GetFilePicker().PickSingleFileAsync(FilePickerFilesType.Video);
				if (selectedFile != null)
				{
					var recordPlayer = new RecordPlayer(new RecordPlayerViewModel(_navigation, selectedFile));
					await _navigation.NavigateOnce(recordPlayer);
				}
			}
		}

		private void ShareRecord(object obj)
		{
			try
			{
				if (_androidFileToPlay != null)
				{
					// Starts from the URI's parameters and adds the name and, when known, the
					// numeric id. The values are then widened to object because the share launcher
					// takes an object dictionary.
					var extraParameters = _androidFileToPlay.Uri
						.ToUriParametersDictionary();
					extraParameters.Add("FileName", _androidFileToPlay.Name);
					if (_androidFileToPlay.FileId.HasValue)
					{
						extraParameters.Add("FileId", _androidFileToPlay.FileId.ToString());
					}

					Dictionary<string, object> formattedExtraParameters = extraParameters
						.ToDictionary(i => i.Key, i => (object)i.Value);

					DependencyResolver.GetGenericTasksLauncher().ShareFileTask(
						AppResources.ShareRecording,
						_androidFileToPlay.MimeType,
						formattedExtraParameters);
				}
				else if (_iosFileToPlay != null)
				{
					// The iOS branch passes the path, the name and the native file object with a
					// fixed "video/mov" MIME type instead of URI parameters.
					var extraParameters = new Dictionary<string, object>
					{
						{ "FullPath", _iosFileToPlay.FullPath },
						{ "FileName", _iosFileToPlay.FileName },
						{ "NSUrl", _iosFileToPlay.NativeSystemFileDataObject }
					};

					DependencyResolver.GetGenericTasksLauncher().ShareFileTask(
						AppResources.ShareRecording,
						"video/mov",
						extraParameters);
				}
			}
			catch (Exception exception)
			{
				// The log call is not awaited and the exception is not rethrown, so a sharing
				// failure leaves the page open.
				exception.LogException("ShareRecording").ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Only acts on an Android file, matching CanDeleteRecord. After the user confirms, it
		/// deletes through the directory media browser and leaves the player through GoBackCommand.
		/// </summary>
		private async void DeleteRecord(object obj)
		{
			if (_androidFileToPlay != null)
			{
				var result = await DialogHelpers.ShowYesNoMessageDialog(
					AppResources.AreYouSure,
					string.Format(AppResources.AreYouSureDeleteFile, _androidFileToPlay.Name));

				if(result)
				{
					var recordingDirectory = StaticHelpers.GetRecordingDirectoryUriInfo();
					var mediaBrowser = DependencyResolver.GetDirectoryMediaBrowser();
					mediaBrowser.DeleteFile(recordingDirectory, _androidFileToPlay);
					GoBackCommand?.Execute(null);
				}
			}
		}

		private void PlaybackSpeedUnavailableError(object obj)
		{
			DependencyResolver.GetToastDisplayer().ShowToast(AppResources.FeatureRequiresMarshmallow);
		}

		/// <summary>
		/// Being async void, callers continue without waiting; the page is popped only after the
		/// user dismisses the error dialog.
		/// </summary>
		private async void InitializationError(object obj)
		{
			await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorOpeningFile);
			await _navigation.PopAsync();
		}

		#endregion
	}
}

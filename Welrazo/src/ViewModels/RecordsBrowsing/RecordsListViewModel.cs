/*
 * Lists the recordings in the configured recording directory and lets the user open, share or
 * delete one. LoadDirectoryFiles creates a fresh collection and hands it to the platform media
 * browser before asking it for files. The list page binds to that collection, and the commands
 * receive the tapped file as their parameter. Opening a file pushes a RecordPlayer page backed by
 * a RecordPlayerViewModel for that file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.ApplicationPages.RecordsBrowsing;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;
using Xamarin.Forms;

namespace Welrazo.ViewModels.RecordsBrowsing
{
	public class RecordsListViewModel : ViewModelBase
	{
		#region Private Members

		private INavigation _navigation;
		private bool _hasRecords;

		#endregion

		#region Public Properties

		/// <summary>
		/// Uses the real path when one is known, otherwise the encoded path of the recording URI,
		/// and a fixed default when no recording URI is configured.
		/// </summary>
		public string RecordingDirectory
		{
			get
			{
				if (StaticValues.Settings.RecordingPathUri != null)
				{
					if (!string.IsNullOrEmpty(StaticValues.Settings.RecordingPathUri.RealPath))
					{
						return StaticValues.Settings.RecordingPathUri.RealPath;
					}
					return StaticValues.Settings.RecordingPathUri.EncodedPath;
				}
				return "DCIM/Welrazo";
			}
		}

		public ObservableCollection<DirectoryBrowserFile> DirectoryFiles { get; set; }

		public bool HasRecords
		{
			get => _hasRecords;
			set
			{
				_hasRecords = value;
				OnPropertyChanged(nameof(HasRecords));
			}
		}

		public ICommand NavigateToPlayerCommand { get; set; }

		public ICommand DeleteRecordCommand { get; set; }

		public ICommand ShareRecordCommand { get; set; }

		#endregion

		#region Constructors

		public RecordsListViewModel(INavigation navigation)
		{
			NavigateToPlayerCommand = new DelegateCommand(NavigateToPlayer);
			ShareRecordCommand = new DelegateCommand(ShareRecord);
			DeleteRecordCommand = new DelegateCommand(DeleteRecord);
			_navigation = navigation;
			// Starts true, so the list counts as having records until the first load checks the
			// collection.
			HasRecords = true;
		}

		public Task LoadDirectoryFiles()
		{
			// Runs on a thread-pool thread. The new collection is announced before the browser is
			// given it, so the view binds to the same instance the browser works with.
			return Task.Run(() =>
			{
				try
				{
					DirectoryFiles = new ObservableCollection<DirectoryBrowserFile>();
					OnPropertyChanged(nameof(DirectoryFiles));

					var recordingDirectory = StaticHelpers.GetRecordingDirectoryUriInfo();
					var mediaBrowser = DependencyResolver.GetDirectoryMediaBrowser();

					// The collection is registered with the browser before GetFiles runs, and
					// HasRecords below reads that same instance afterwards.
					mediaBrowser.InitializeCollection(DirectoryFiles);
					mediaBrowser.GetFiles(recordingDirectory);

					// HasRecords is refreshed here on every load of this view model.
					HasRecords = DirectoryFiles.Any();
				}
				catch (Exception exception)
				{
					// The log call is not awaited, and the returned task completes normally even
					// when loading fails.
					exception.LogException("RecordingsBrowser").ConfigureAwait(false);
				}
			});
		}

		/// <summary>
		/// Needs LoadDirectoryFiles to have run first, because DirectoryFiles is only created
		/// there.
		/// </summary>
		public void ClearDirectoryFiles()
		{
			DirectoryFiles.Clear();
		}

		#endregion

		#region Private Functions

		/// <summary>
		/// Builds the player view model from the tapped file and pushes the player page; any other
		/// parameter type is ignored.
		/// </summary>
		private async void NavigateToPlayer(object tappedItem)
		{
			if (tappedItem is DirectoryBrowserFile selectedFile)
			{
				var playerViewModel = new RecordPlayerViewModel(_navigation, selectedFile);
				var recordPlayer = new RecordPlayer(playerViewModel);
				await _navigation.NavigateOnce(recordPlayer);
			}
		}

		private void ShareRecord(object param)
		{
			try
			{
				if (param is DirectoryBrowserFile selectedFile)
				{
					// Uses the same parameter set as the player's share: URI parameters plus the
					// name and, when present, the id, with values widened to object for the
					// launcher.
					var extraParameters = selectedFile.Uri.ToUriParametersDictionary();
					extraParameters.Add("FileName", selectedFile.Name);
					if (selectedFile.FileId.HasValue)
					{
						extraParameters.Add("FileId", selectedFile.FileId.ToString());
					}

					Dictionary<string, object> formattedExtraParameters = extraParameters
						.ToDictionary(i => i.Key, i => (object)i.Value);

					DependencyResolver.GetGenericTasksLauncher().ShareFileTask(
						AppResources.ShareRecording,
						selectedFile.MimeType,
						formattedExtraParameters);
				}
			}
			catch (Exception exception)
			{
				exception.LogException("ShareRecording").ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Asks for confirmation first. It removes the file from the bound list only when the media
		/// browser reports the deletion succeeded, so a failed delete leaves the entry visible.
		/// </summary>
		private async void DeleteRecord(object param)
		{
			if (param is DirectoryBrowserFile recordToDelete)
			{
				var result = await DialogHelpers.ShowYesNoMessageDialog(
					AppResources.AreYouSure,
					string.Format(AppResources.AreYouSureDeleteFile, recordToDelete.Name));

				if(result)
				{
					var recordingDirectory = StaticHelpers.GetRecordingDirectoryUriInfo();
					var mediaBrowser = DependencyResolver.GetDirectoryMediaBrowser();
					var deleteResult = mediaBrowser.DeleteFile(recordingDirectory, recordToDelete);
					if(deleteResult)
					{
						DirectoryFiles.Remove(recordToDelete);
					}
				}
			}
		}



		#endregion
	}
}

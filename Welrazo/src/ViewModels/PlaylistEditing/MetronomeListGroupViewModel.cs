/*
 * Wraps one metronome as an expandable group in a playlist list: the collection holds its sequence
 * or marker rows, and properties expose its name, export selection and reorder state. With a
 * parent playlist editor the constructor wires tap, load and delete commands; without one, the
 * group is only selected for export. Tapping the group asks the parent to hide the other groups,
 * then collapses this one or grows its cell. It then fills rows from the metronome model, which is
 * read from the database only when its list is still null. Audio-track metronomes show markers and
 * others show sequences.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

using FormsHelper.Controls;
using FormsHelper.Mvvm;

using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;

using Welrazo.Models;
using Welrazo.Strings;
using Welrazo.Helpers;

namespace Welrazo.ViewModels.PlaylistEditing
{
	public class MetronomeListGroupViewModel : ObservableCollection<MetronomeListItemViewModel>, INotifyPropertyChanged
	{

		/// <summary>
		/// Expanded cell heights in layout units, chosen by ExpandViewCell from the device idiom
		/// and whether the platform is iOS.
		/// </summary>
		private const int ViewGroupExpandedCellHeightPhones = 130;
		private const int ViewGroupExpandedCellHeightPhonesIOS = 110;
		private const int ViewGroupExpandedCellHeightTablets = 180;
		private const int ViewGroupExpandedCellHeightTabletsIOS = 160;
		private const int ViewGroupExpandedCellHeightDesktops = 230;

		#region Fields

		MetronomeModel _metronomeModel;

		/// <summary>
		/// Null when the group serves export selection only; then the commands stay null and
		/// DeleteMetronome must not run.
		/// </summary>
		readonly AddEditPlaylistPageViewModel _parentViewModel;

		IToastDisplayer _toastDisplayer;

		bool _isMarkedForReorder;
		bool _isExpanded;
		bool _hasSequencesSelected;
		bool _hasMarkersSelected;
		bool _isSelectedForExport;

		ExportPlaylistMode _exportMode;

		Color _listRowBackgroundColor;

		/// <summary>
		/// Set only by GroupTapped; until the first tap it is null and ExpandViewCell and
		/// ShrinkViewCell do nothing.
		/// </summary>
		ViewCell _vcCurrentlyOpenedGroup;

		#endregion Fields

		#region Properties

		public MetronomeModel MetronomeModel
		{
			get { return _metronomeModel; }
		}

		public AddEditPlaylistPageViewModel ParentViewModel
		{
			get { return _parentViewModel; }
		}

		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				_isExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		public bool HasSequencesSelected
		{
			get
			{
				return _hasSequencesSelected;
			}
			set
			{
				_hasSequencesSelected = value;
				OnPropertyChanged("HasSequencesSelected");
			}
		}

		public bool HasMarkersSelected
		{
			get
			{
				return _hasMarkersSelected;
			}
			set
			{
				_hasMarkersSelected = value;
				OnPropertyChanged("HasMarkersSelected");
			}
		}

		/// <summary>
		/// Read-only here; TapForReorder is the only place that flips it.
		/// </summary>
		public bool IsMarkedForReorder
		{
			get
			{
				return _isMarkedForReorder;
			}
		}

		public bool IsSelectedForExport
		{
			get
			{
				return _isSelectedForExport;
			}
			// For an audio-track metronome in Share mode, any assignment, true or false, shows the
			// toast and stores false.
			set
			{
				if (IsAudioTrackMetronome)
				{
					if (_exportMode == ExportPlaylistMode.Share)
					{
						DependencyResolver.GetToastDisplayer().ShowToast(AppResources.CannotShareAudioTrackMetronomes);
						_isSelectedForExport = false;
					}
					else{
						_isSelectedForExport = value;
					}
				}
				else{
					_isSelectedForExport = value;
				}

				OnPropertyChanged("IsSelectedForExport");
			}
		}

		public ExportPlaylistMode ExportMode
		{
			get
			{
				return _exportMode;
			}
			// Setting the mode also resets the selection through the setter: All selects every
			// group, Share selects only non-audio groups, and any other mode clears it.
			set
			{
				_exportMode = value;

				IsSelectedForExport = (_exportMode == ExportPlaylistMode.All || (_exportMode == ExportPlaylistMode.Share && !IsAudioTrackMetronome));

				OnPropertyChanged("ExportMode");
			}
		}

		public Color ListRowBackgroundColor
		{
			get
			{
				return _listRowBackgroundColor;
			}
			set
			{
				_listRowBackgroundColor = value;
				OnPropertyChanged("ListRowBackgroundColor");
			}
		}

		public string MetronomeName
		{
			get
			{
				return _metronomeModel.Name;
			}
			// The model always takes the new name, but the database is written only for a name
			// with non-whitespace text, so an emptied name is not saved.
			set
			{
				_metronomeModel.Name = value;

				if (!string.IsNullOrEmpty(_metronomeModel.Name) && !string.IsNullOrWhiteSpace(_metronomeModel.Name))
				{
					StaticValues.Database.UpdateMetronome(_metronomeModel);
				}

				OnPropertyChanged("MetronomeName");
			}
		}

		public int MetronomeSequencesCount
		{
			get
			{
				return _metronomeModel.SequenceCount;
			}
			// Changes the model's count without a database write.
			set
			{
				_metronomeModel.SequenceCount = value;
				OnPropertyChanged("MetronomeSequencesCount");
			}
		}

		public bool IsAudioTrackMetronome
		{
			get{ return _metronomeModel.IsAudioTrack(); }
		}

		public System.Collections.Generic.List<MetronomeSequenceModel> MetronomeSequences
		{
			get { return _metronomeModel.MetronomeSequences; }
		}

		public System.Collections.Generic.List<MetronomeMarkerModel> MetronomeMarkers
		{
			get { return _metronomeModel.MetronomeMarkers; }
		}

		#endregion Properties

		#region Commands

		public ICommand GroupTappedCommand { get; set; }

		public ICommand LoadSequencesButtonTappedCommand { get; set; }

		public ICommand LoadMarkersButtonTappedCommand { get; set; }

		public ICommand DeleteMetronomeCommand{ get; set; }

		#endregion Commands

		#region Constructor

		public MetronomeListGroupViewModel(MetronomeModel metronome, AddEditPlaylistPageViewModel parentViewModel)
		{
			_metronomeModel = metronome;
			_parentViewModel = parentViewModel;

			_isExpanded = false;
			_hasMarkersSelected = false;
			_hasSequencesSelected = false;
			_listRowBackgroundColor = StaticValues.UnselectedListRowColor;

			_toastDisplayer = DependencyResolver.GetToastDisplayer();
		
			// Without a parent the setter still applies the audio-track rule using the enum's
			// default export mode.
			if (parentViewModel != null)
			{
				PrepareCommandsForPlaylistEditing();
			}
			else
			{
				IsSelectedForExport = true;
			}
		}

		void PrepareCommandsForPlaylistEditing()
		{
			GroupTappedCommand = new DelegateCommand(GroupTapped);

			LoadSequencesButtonTappedCommand = new DelegateCommand(LoadSequencesButtonTapped);

			LoadMarkersButtonTappedCommand = new DelegateCommand(LoadMarkersButtonTapped);

			DeleteMetronomeCommand = new DelegateCommand (DeleteMetronome);
		}

		#endregion Constructor

		#region Functions

		/// <summary>
		/// Goes through the setter so the audio-track Share rule still applies.
		/// </summary>
		void MetronomeTappedForExport(object obj)
		{
			IsSelectedForExport = !IsSelectedForExport;
		}

		async void GroupTapped(object containingCell)
		{
			// Assumes the command parameter is a ViewCell whose parent is a BindableListView bound
			// to the editor view model.
			_vcCurrentlyOpenedGroup = containingCell as ViewCell;
			var lv = _vcCurrentlyOpenedGroup.Parent as BindableListView;
			(lv.BindingContext as AddEditPlaylistPageViewModel).HideOtherGroups(this);

			// An expanded group collapses; a collapsed one grows its cell first, then loads
			// markers or sequences.
			if (IsExpanded)
			{
				HideGroup();
			}
			else
			{
				ExpandViewCell();

				if (IsAudioTrackMetronome)
				{
					HasMarkersSelected = true;
					HasSequencesSelected = false;

					if (Device.RuntimePlatform == Device.iOS)
					{
						// On iOS a placeholder row with Id -1 shows while markers load.
						// ContinueWith removes it on this thread once loading ends, even if loading
						// fails.
						var dummyMarker = new MetronomeListItemViewModel(new MetronomeMarkerModel(){ Id = -1, Name = "Loading"}, this, false);

						Add(dummyMarker);

						// Loads without the empty-list toast, unlike the markers button.
						await LoadMarkers(false).ContinueWith(_ => { Remove(dummyMarker); }, TaskScheduler.FromCurrentSynchronizationContext());
					}
					else
						await LoadMarkers(false);
				}
				else
				{
					HasMarkersSelected = false;
					HasSequencesSelected = true;

					await LoadSequences(lv);
				}
			}
		}

		void ExpandViewCell()
		{
			if (_vcCurrentlyOpenedGroup != null)
			{
				// Phone gets 130, or 110 on iOS; desktop gets 230; any other idiom gets the tablet
				// values 180, or 160 on iOS.
				_vcCurrentlyOpenedGroup.Height = Device.Idiom == TargetIdiom.Phone ? (Device.RuntimePlatform != Device.iOS ? ViewGroupExpandedCellHeightPhones : ViewGroupExpandedCellHeightPhonesIOS) : Device.Idiom == TargetIdiom.Desktop ? ViewGroupExpandedCellHeightDesktops : (Device.RuntimePlatform != Device.iOS ? ViewGroupExpandedCellHeightTablets : ViewGroupExpandedCellHeightTabletsIOS);
				if (Device.RuntimePlatform != Device.iOS)
					_vcCurrentlyOpenedGroup.ForceUpdateSize();
			}
		}

		void ShrinkViewCell()
		{
			if (_vcCurrentlyOpenedGroup != null)
			{
				// -1 is the Cell default and drops the explicit height set by ExpandViewCell.
				_vcCurrentlyOpenedGroup.Height = -1;
				if (Device.RuntimePlatform != Device.iOS)
					_vcCurrentlyOpenedGroup.ForceUpdateSize();
			}
		}
			
		async Task LoadSequences(BindableListView parentListView = null)
		{
			// Off UWP the database is read on a background thread and the rows are added on the
			// main thread; on UWP both run on the caller's thread.
			if (Device.RuntimePlatform != StaticValues.UWPString)
			{
				await Task.Run(async () =>
				{
					if (_metronomeModel.MetronomeSequences == null)
					{
						StaticValues.Database.SelectMetronomeSequences(_metronomeModel);
					}

					// The bound rows change on the main thread.
					await Device.InvokeOnMainThreadAsync(() =>
					{
						// Bar numbers are a running sum of loop counts starting at 1: loop counts
						// 4, 2, 3 give bars 1, 5 and 7.
						int i = 1;

						foreach(var seq in _metronomeModel.MetronomeSequences)
						{
							this.Add(new MetronomeListItemViewModel(seq, this){ BarNumber = i});
							i += seq.LoopCount;
						}

						IsExpanded = true;
					});
				});
			}
			else
			{
				if (_metronomeModel.MetronomeSequences == null)
				{
					StaticValues.Database.SelectMetronomeSequences(_metronomeModel);
				}

				int i = 1;

				foreach (var seq in _metronomeModel.MetronomeSequences)
				{
					this.Add(new MetronomeListItemViewModel(seq, this) { BarNumber = i });
					i += seq.LoopCount;
				}

				IsExpanded = true;
			}
		}

		/// <summary>
		/// When the flag is true and the metronome has no markers, a toast reports it; IsExpanded
		/// becomes true either way.
		/// </summary>
		async Task LoadMarkers(bool hasToShowEmptyListToast)
		{
			if (Device.RuntimePlatform != StaticValues.UWPString)
			{
				await Task.Run(async () =>
				{
					if (_metronomeModel.MetronomeMarkers == null)
					{
						StaticValues.Database.SelectMetronomeMarkers(_metronomeModel);
					}

					// The bound rows change on the main thread.
					await Device.InvokeOnMainThreadAsync(() =>
					{
						if(_metronomeModel.MetronomeMarkers.Any())
						{
							foreach (var marker in _metronomeModel.MetronomeMarkers)
							{
								Add(new MetronomeListItemViewModel(marker, this, false));
							}
						}
						else if (hasToShowEmptyListToast)
						{
							_toastDisplayer.ShowToast(AppResources.NoMarkersForThisMetronome);
						}

						IsExpanded = true;
					});
				});
			}
			else
			{
				if (_metronomeModel.MetronomeMarkers == null)
				{
					StaticValues.Database.SelectMetronomeMarkers(_metronomeModel);
				}

				if (_metronomeModel.MetronomeMarkers.Any())
				{
					foreach (var marker in _metronomeModel.MetronomeMarkers)
					{
						Add(new MetronomeListItemViewModel(marker, this, false));
					}
				}
				else if (hasToShowEmptyListToast)
				{
					_toastDisplayer.ShowToast(AppResources.NoMarkersForThisMetronome);
				}

				IsExpanded = true;
			}

			return;
		}

		public void AddSequence(MetronomeSequenceModel sequence)
		{
			// Zero-based position equal to the current count, so the sequence goes last; requires
			// MetronomeSequences to be loaded, not null.
			sequence.SequencePosition = _metronomeModel.MetronomeSequences.Count;
			_metronomeModel.MetronomeSequences.Add(sequence);
			base.Add(new MetronomeListItemViewModel(sequence, this));
			// Incremented through the property so the count change is announced.
			MetronomeSequencesCount++;
		}

		public void AddNewMarker()
		{
			if (_metronomeModel.MetronomeMarkers == null)
			{
				_metronomeModel.MetronomeMarkers = new System.Collections.Generic.List<MetronomeMarkerModel>();
			}

			// The new marker goes one bar after the highest existing bar: markers at 3 and 8 give
			// 9, and an empty list gives 1. It is added to the model and rows only, not the
			// database.
			var maxOrderedMarker = _metronomeModel.MetronomeMarkers.OrderByDescending(m => m.BarNumber).FirstOrDefault();

			int newBarNumber = maxOrderedMarker?.BarNumber ?? 0;

			var marker = new MetronomeMarkerModel { BarNumber = newBarNumber + 1, Name = AppResources.UnnamedMarker};
			_metronomeModel.MetronomeMarkers.Add(marker);
			Add(new MetronomeListItemViewModel(marker, this, false));
		}

		/// <summary>
		/// Recomputes bar numbers over the current rows in their displayed order with the same
		/// running sum as LoadSequences, so it must run after rows are reordered or loop counts
		/// change.
		/// </summary>
		public void RefreshSequenceBarNumbers()
		{
			int i = 1;

			foreach (var sequ in this)
			{
				sequ.BarNumber = i;
				i += sequ.LoopCount;
			}
		}

		async void LoadSequencesButtonTapped(object obj)
		{
			// HideGroup clears rows and shrinks the cell, so ExpandViewCell must follow to regrow
			// it before loading.
			HideGroup();
			ExpandViewCell();

			HasMarkersSelected = false;
			HasSequencesSelected = true;

			await LoadSequences();
		}

		async void LoadMarkersButtonTapped(object obj)
		{
			// Same clear-then-regrow order as the sequences button, but an empty marker list shows
			// a toast here.
			HideGroup();
			ExpandViewCell();

			HasSequencesSelected = false;
			HasMarkersSelected = true;

			await LoadMarkers(true);
		}

		async void DeleteMetronome(object obj)
		{
			// Runs only after confirmation; an audio file is deleted first, then the group leaves
			// the parent's list. The parent is told to refresh HasRecords and CanAddAudioTrack
			// before the database delete and the playlist update.
			if (await DialogHelpers.ShowYesNoMessageDialog(AppResources.AreYouSure, AppResources.AreYouSureDeleteMetronome))
			{
				if (IsAudioTrackMetronome)
				{
					await DependencyResolver.GetLocalFileManager().DeleteFileAsync(_metronomeModel.AudioTrackFullPath);
				}

				_parentViewModel.Metronomes.Remove(this);
				_parentViewModel.PlaylistTrackCount--;

				_parentViewModel.OnPropertyChanged("HasRecords");
				_parentViewModel.OnPropertyChanged("CanAddAudioTrack");

				StaticValues.Database.DeleteMetronome(_metronomeModel);

				StaticValues.Database.UpdatePlaylist(_parentViewModel.PlaylistModel);
			}
		}

		/// <summary>
		/// Public entry points with no list view; markers load without the empty-list toast.
		/// </summary>
		public Task LoadSequences()
		{
			return LoadSequences(null);
		}

		public Task LoadMarkers()
		{
			return LoadMarkers(false);
		}

		public void HideGroup()
		{
			// On iOS rows are removed one by one from the front, each raising its own Remove
			// notification, while other platforms raise the single Reset from Clear.
			if(Device.RuntimePlatform == Device.iOS) 
			{
				while(this.Any())
				{
					this.RemoveAt(0);
				}
			}
			else
				Clear();

			IsExpanded = false;
			ShrinkViewCell();
		}

		/// <summary>
		/// Each call flips the reorder mark and switches the row color between the selection and
		/// unselected colors.
		/// </summary>
		public void TapForReorder()
		{
			_isMarkedForReorder = !_isMarkedForReorder;
			OnPropertyChanged("IsMarkedForReorder");

			if (_isMarkedForReorder)
			{
				ListRowBackgroundColor = StaticValues.SelectionColor;
			}
			else
			{
				ListRowBackgroundColor = StaticValues.UnselectedListRowColor;
			}
		}

		/// <summary>
		/// On iOS the group's text form is the localized loading text; elsewhere it is the default
		/// type name.
		/// </summary>
		public override string ToString()
		{
			if(Device.RuntimePlatform == Device.iOS)
				return AppResources.Loading;
			else
				return base.ToString();
		}

		#endregion Functions

		#region INotifyPropertyChanged Implementation

		/// <summary>
		/// Declared again here with INotifyPropertyChanged listed on the class, so bindings to this
		/// interface receive the property names raised by OnPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Public, and called with explicit names throughout; the caller name is used only when no
		/// argument is passed.
		/// </summary>
		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion INotifyPropertyChanged Implementation

	}
}

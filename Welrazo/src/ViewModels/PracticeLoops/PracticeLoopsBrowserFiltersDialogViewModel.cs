/*
 * Backs a filter dialog with selectable tags and two mutually exclusive purchase filters. The
 * owner fills the tag list through UpdateAllLoopTagsList. Each filter change is reported through
 * NotifyFilterSelectionChanged, which marks the dialog dirty and raises OnFilterSelectionChanged.
 * The owner clears that flag with SetDialogNotDirty, and SelectedTagIds reads the current
 * selection straight from the tag view models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Welrazo.PracticeLoops.Models;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.PracticeLoops
{
	public class PracticeLoopsBrowserFiltersDialogViewModel : ViewModelBase
	{
		#region Private Members

		private List<SelectableLoopTagViewModel> _allLoopTags;
		private bool _isShowOnlyNotPurchasedSelected;
		private bool _isShowOnlyPurchasedSelected;
		private bool _isDialogDirty;

		#endregion

		#region Events

		public EventHandler OnFilterSelectionChanged;

		public EventHandler OnDialogClosed;

		#endregion

		#region Properties

		public List<SelectableLoopTagViewModel> AllLoopTags
		{
			get => _allLoopTags;
			set
			{
				_allLoopTags = value;
				OnPropertyChanged(nameof(AllLoopTags));
			}
		}

		public bool IsShowOnlyNotPurchasedSelected
		{
			get => _isShowOnlyNotPurchasedSelected;
			set
			{
				_isShowOnlyNotPurchasedSelected = value;
				OnPropertyChanged(nameof(IsShowOnlyNotPurchasedSelected));
			}
		}

		public bool IsShowOnlyPurchasedSelected
		{
			get => _isShowOnlyPurchasedSelected;
			set
			{
				_isShowOnlyPurchasedSelected = value;
				OnPropertyChanged(nameof(IsShowOnlyPurchasedSelected));
			}
		}

		public bool IsDialogDirty => _isDialogDirty;

		/// <summary>
		/// Client-side-only filters are filters that are done after downloading the list from the server.
		/// </summary>
		public bool IsAnyClientSideFilterSelected => IsShowOnlyNotPurchasedSelected || IsShowOnlyPurchasedSelected;

		/// <summary>
		/// Returns an empty array rather than null before any tag list has been loaded.
		/// </summary>
		public Guid[] SelectedTagIds => AllLoopTags?
			.Where(lt => lt.IsSelected)
			.Select(lt => lt.Id)
			.ToArray() ?? new Guid[0];

		#endregion

		#region Commands

		public ICommand DeselectAllCommand { get; set; }

		#endregion

		public PracticeLoopsBrowserFiltersDialogViewModel()
        {
            _allLoopTags = null;
            _isShowOnlyNotPurchasedSelected = false;
            _isShowOnlyPurchasedSelected = false;
            _isDialogDirty = false;

            DeselectAllCommand = new DelegateCommand(DeselectAll);
        }

		/// <summary>
		/// Keeps the two purchase filters exclusive: setting one to true sets the other to false.
		/// That second notification stops because its value is false, so the recursion is only one
		/// level deep.
		/// </summary>
		public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if(propertyName == nameof(IsShowOnlyNotPurchasedSelected))
			{
				if(IsShowOnlyNotPurchasedSelected)
				{
					IsShowOnlyPurchasedSelected = false;
				}
			}
			else if(propertyName == nameof(IsShowOnlyPurchasedSelected))
			{
				if(IsShowOnlyPurchasedSelected)
				{
					IsShowOnlyNotPurchasedSelected = false;
				}
			}
		}

        public void SetDialogNotDirty()
        {
            _isDialogDirty = false;
        }

        public void UpdateAllLoopTagsList(List<LoopTag> loopTags)
        {
            if(loopTags == null)
			{
				throw new ArgumentNullException(nameof(loopTags));
			}

			// Skips rebuilding when a non-empty list is already loaded and the new list has the
			// same count, so the existing selections are kept. The check compares counts only, not
			// the tags themselves.
			if(_allLoopTags != null && _allLoopTags.Any() && loopTags.Count == _allLoopTags.Count)
			{
				return;
			}

			var newLoopTagList = new List<SelectableLoopTagViewModel>();
			foreach(var loopTag in loopTags)
			{
				newLoopTagList.Add(new SelectableLoopTagViewModel(loopTag));
			}

			// Empties the old list before swapping in the new one, so anything still holding the
			// old list instance sees it empty.
			AllLoopTags?.Clear();
			AllLoopTags = newLoopTagList;
		}

        public void NotifyFilterSelectionChanged(object sender)
        {
            _isDialogDirty = true;
            OnFilterSelectionChanged?.Invoke(sender, null);
        }

		public void NotifyDialogClosed(object sender)
		{
			OnDialogClosed?.Invoke(sender, null);
		}

		#region Command Handlers

		/// <summary>
		/// Clears each tag's selection in place; by itself it neither marks the dialog dirty nor
		/// raises OnFilterSelectionChanged.
		/// </summary>
		private void DeselectAll(object obj)
		{
			if(AllLoopTags == null)
			{
				return;
			}
			foreach(var l in AllLoopTags)
			{
				l.IsSelected = false;
			}
		}

        #endregion
    }
}

/*
 * Turns a LoopTag's id and name into a bindable row with a selection flag that starts cleared.
 * Only IsSelected raises change notifications; Id and Name are plain settable properties.
 */
using System;
using Welrazo.PracticeLoops.Models;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.PracticeLoops
{
    public class SelectableLoopTagViewModel : ViewModelBase
    {
        private bool _isSelected;

        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public SelectableLoopTagViewModel(LoopTag loopTag)
        {
            // A null tag is rejected before any field is copied.
            if (loopTag is null)
            {
                throw new ArgumentNullException(nameof(loopTag));
            }

            Id = loopTag.Id;
            Name = loopTag.Name;
            _isSelected = false;
        }
    }
}

/*
 * Holds a tempo multiplier that starts at the default value, not at the parent's current one.
 * Every change, from the slider or the step and reset commands, passes through the rounding and
 * clamping setter. The parent sees the value only when the submit command runs.
 */
using System;
using System.Windows.Input;
using Welrazo.Helpers;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels
{
    /// <summary>
    /// Edits a copy of the page's tempo multiplier; only SubmitNewTempoMultiplierCommand hands
    /// the value back to the metronome page view model.
    /// </summary>
    public class TempoMultiplierSetupViewModel : ViewModelBase
    {
        private readonly MetronomePageViewModel _parentViewModel;
        private double _tempoMultiplier;

        public double MinimumTempoMultiplierValue => CrossPlatformConstants.MinimumTempoMultiplierValue;

        public double MaximumTempoMultiplierValue => CrossPlatformConstants.MaximumTempoMultiplierValue;

        /// <summary>
        /// Any idiom other than phone (tablet, desktop and the like) gets the tablet height.
        /// </summary>
        public double DialogHeightRequest => Device.Idiom != TargetIdiom.Phone
            ? CrossPlatformConstants.TempoMultiplierDialogHeightTablet
            : CrossPlatformConstants.TempoMultiplierDialogHeight;

        /// <summary>
        /// Rounded to two decimals and clamped to the allowed range, so slider positions and
        /// button steps give the same values.
        /// </summary>
        public double TempoMultiplier
        {
            get => _tempoMultiplier;
            set
            {
                // Rounding absorbs floating-point drift from repeated steps: 0.1 + 0.2 gives
                // 0.30000000000000004, stored as 0.3. Clamping then holds the value inside the
                // allowed range.
                _tempoMultiplier = Math.Max(MinimumTempoMultiplierValue, Math.Min(MaximumTempoMultiplierValue, Math.Round(value, 2)));
                // Raised even when clamping leaves the value unchanged, such as Add at the
                // maximum.
                OnPropertyChanged();
            }
        }

        public ICommand AddTempoMultiplierCommand { get; }
        public ICommand SubtractTempoMultiplierCommand { get; }
        public ICommand BackToDefaultMultiplierValueCommand { get; }
        public ICommand SubmitNewTempoMultiplierCommand { get; }

        public TempoMultiplierSetupViewModel(MetronomePageViewModel parentViewModel)
        {
            _parentViewModel = parentViewModel;
            // Set on the field, so construction raises no PropertyChanged.
            _tempoMultiplier = MetronomePageViewModel.DefaultTempoMultiplierValue;

            // The += goes through the property setter, so each step is rounded and clamped.
            AddTempoMultiplierCommand = new DelegateCommand(obj => TempoMultiplier += CrossPlatformConstants.TempoMultiplierValueStep);
            SubtractTempoMultiplierCommand = new DelegateCommand(obj => TempoMultiplier -= CrossPlatformConstants.TempoMultiplierValueStep);
            BackToDefaultMultiplierValueCommand = new DelegateCommand(obj => TempoMultiplier = MetronomePageViewModel.DefaultTempoMultiplierValue);
            SubmitNewTempoMultiplierCommand = new DelegateCommand(obj => _parentViewModel.TempoMultiplier = TempoMultiplier);
        }
    }
}

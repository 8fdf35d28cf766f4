/*
 * Exposes the metronome sound balance as an int for binding. SelectedBalance reads and writes the
 * shared Helpers.StaticValues.Settings value by casting to and from MetronomeSoundBalance, and it
 * raises a change notification on every set. Balances offers the three choices as ints, in the
 * order Center, Left, Right.
 */
using Welrazo.Enums;
using FormsHelper.Mvvm;
using System.Collections.Generic;

namespace Welrazo.ViewModels.Settings
{
    public class SoundsBalanceViewModel : ViewModelBase
    {
        public List<int> Balances { get; set; }

        public int SelectedBalance
        {
            get
            {
                return (int)Helpers.StaticValues.Settings.MetronomeSoundBalance;
            }
            set
            {
                Helpers.StaticValues.Settings.MetronomeSoundBalance = (MetronomeSoundBalance)value;
                OnPropertyChanged("SelectedBalance");
            }
        }

        public SoundsBalanceViewModel()
        {
            Balances = new List<int>() { (int)MetronomeSoundBalance.Center, (int)MetronomeSoundBalance.Left, (int)MetronomeSoundBalance.Right };
        }
    }
}

/*
 * Holds one sequence's bar, tempo, meter, beat pattern, loop count and infinite flag as bindable
 * values, with no model behind them; subclasses copy values in from a model and write them back.
 * RepeatUntil has no field of its own and is computed from BarNumber and LoopCount, so those two
 * setters also announce RepeatUntil. The IsInfinite setter also announces the colour of the loop
 * fields.
 */
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PlaylistEditor
{
    /// <summary>
    /// The values of one metronome sequence as the playlist editors show and edit them.
    /// </summary>
    public class MetronomeSequenceValuesViewModel : ViewModelBase
    {
        #region Fields

        private int _barNumber;
        private int _tempo;
        private int _meterNumerator;
        private int _meterDenominator;
        private string _beatPattern;
        private int _loopCount;
        private bool _isInfinite;

        #endregion

        #region Properties

        public int BarNumber
        {
            get => _barNumber;
            set
            {
                _barNumber = value;
                OnPropertyChanged(nameof(BarNumber));
                // RepeatUntil is derived, so a bar change must announce it as well, or the shown
                // end bar stays stale.
                OnPropertyChanged(nameof(RepeatUntil));
            }
        }

        public int Tempo
        {
            get => _tempo;
            set
            {
                _tempo = value;
                OnPropertyChanged(nameof(Tempo));
            }
        }

        public int MeterNumerator
        {
            get => _meterNumerator;
            set
            {
                _meterNumerator = value;
                OnPropertyChanged(nameof(MeterNumerator));
            }
        }

        public int MeterDenominator
        {
            get => _meterDenominator;
            set
            {
                _meterDenominator = value;
                OnPropertyChanged(nameof(MeterDenominator));
            }
        }

        public string BeatPattern
        {
            get => _beatPattern;
            set
            {
                _beatPattern = value;
                OnPropertyChanged(nameof(BeatPattern));
            }
        }

        public int LoopCount
        {
            get => _loopCount;
            set
            {
                _loopCount = value;
                OnPropertyChanged(nameof(LoopCount));
                // A loop count change moves the end bar just as a bar change does.
                OnPropertyChanged(nameof(RepeatUntil));
            }
        }

        /// <summary>
        /// The bar the sequence repeats until, one past its last bar: BarNumber 5 with 3 loops
        /// gives 8. Setting it changes the loop count.
        /// </summary>
        public int RepeatUntil
        {
            get => BarNumber + LoopCount;
            // BarNumber stays fixed and only the count moves: with BarNumber 5, setting 8 gives
            // LoopCount 3, and a value below BarNumber gives a negative count.
            set => LoopCount = value - BarNumber;
        }

        /// <summary>
        /// The colour depends on this flag alone, so its setter is where that change is announced.
        /// </summary>
        public virtual bool IsInfinite
        {
            get => _isInfinite;
            set
            {
                _isInfinite = value;
                OnPropertyChanged(nameof(IsInfinite));
                OnPropertyChanged(nameof(RepeatUntilFontColor));
            }
        }

        /// <summary>
        /// The loop fields are dimmed while the sequence loops forever.
        /// </summary>
        public Color RepeatUntilFontColor =>
            (Color)Application.Current.Resources[IsInfinite ? "SecondaryText" : "FontWhite"];

        #endregion
    }
}

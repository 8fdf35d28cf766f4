using Welrazo.ViewModels.PlaylistEditor;

namespace Welrazo.ViewModels.PlaylistEditing
{
    /// <summary>
    /// The values the sequence dialog edits; the page copies them back to the sequence on OK.
    /// </summary>
    public class EditMetronomeSequenceViewModel : MetronomeSequenceValuesViewModel
    {
        #region Fields

        private bool _canBeInfinite;

        #endregion

        #region Properties

        /// <summary>
        /// Only the last sequence of a metronome may loop forever.
        /// </summary>
        public bool CanBeInfinite
        {
            get => _canBeInfinite;
            set
            {
                _canBeInfinite = value;
                OnPropertyChanged(nameof(CanBeInfinite));
            }
        }

        /// <summary>
        /// Stays false while the sequence cannot be infinite.
        /// </summary>
        public override bool IsInfinite
        {
            get => base.IsInfinite;
            set => base.IsInfinite = value && CanBeInfinite;
        }

        #endregion
    }
}

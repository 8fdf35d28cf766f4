/*
 * Represents one choosable metronome sound by its key, with a selection flag that drives its
 * display color.
 */
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    public class MetronomeSoundViewModel: ViewModelBase
    {
        #region Fields
        private bool _isSelected;
        #endregion

        #region Properties
        public string SoundKey { get; set; }
        /// <summary>
        /// Setting IsSelected also notifies SelectedColor, which is computed from it: white when
        /// selected, gray otherwise.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(SelectedColor));
            }
        }

        public Color SelectedColor
        {
            get
            {
                if (!IsSelected)
                {
                    return Color.Gray;
                }
                else
                {
                    return Color.White;
                }
            }
        }
        #endregion
    }
}

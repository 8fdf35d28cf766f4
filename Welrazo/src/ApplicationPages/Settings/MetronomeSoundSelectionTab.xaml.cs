/*
 * Code-behind for a Xamarin.Forms settings page whose list of metronome sounds can be scrolled to
 * a chosen entry; it also holds a metronome sound type that callers can set and read back.
 */
using System;

using Welrazo.ViewModels.Settings;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MetronomeSoundSelectionTab : ContentPage
    {
		private Welrazo.Enums.MetronomeSoundType metronomeSoundType;

		public Welrazo.Enums.MetronomeSoundType MetronomeSoundType
		{
			get => metronomeSoundType;
			set
			{
				metronomeSoundType = value;
			}
		}

        public MetronomeSoundSelectionTab()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Animates the list so the given sound sits centered; a null argument does nothing, and
        /// any exception from ScrollTo is caught and ignored, so callers never see a failure.
        /// </summary>
        public void ScrollListTo(MetronomeSoundViewModel selectedSound)
        {
            try
            {
                if (selectedSound != null)
                {
                    this.LvSounds.ScrollTo(selectedSound, ScrollToPosition.Center, true);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

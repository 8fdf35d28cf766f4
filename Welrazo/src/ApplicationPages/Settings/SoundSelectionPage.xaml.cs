/*
 * Backs a XAML page that lists metronome sounds; it holds a sound type value and can scroll a
 * chosen sound to the centre of the list.
 */
using System;
using Welrazo.Enums;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SoundSelectionPage : ContentPage
	{
	    public MetronomeSoundType MetronomeSoundType { get; set; }

		public SoundSelectionPage ()
		{
			InitializeComponent ();
		}

	    public void ScrollListTo(MetronomeSoundViewModel selectedSound)
	    {
	        // A null sound skips scrolling, and any exception from scrolling is swallowed, so the
	        // caller never sees a failure.
	        try
	        {
	            if (selectedSound != null)
	            {
	                LvSounds.ScrollTo(selectedSound, ScrollToPosition.Center, true);
	            }
            }
	        catch (Exception)
	        {
	            // ignored
	        }
	    }
    }
}

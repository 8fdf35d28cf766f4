/*
 * Fades each cell's view to full opacity over 250 ms when it appears, except on UWP.
 */
using Xamarin.Forms;

namespace FormsHelper.Controls
{
	public class AnimatedViewCell : ViewCell
	{
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			if (Device.RuntimePlatform != "UWP")
				await View.FadeTo(1, 250, Easing.SinIn);
		}
    }
}

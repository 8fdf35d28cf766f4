/*
 * Code-behind for a settings page whose XAML is compiled at build time; the markup defines its
 * content.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MetronomeSoundsBalanceSettings
    {
		public MetronomeSoundsBalanceSettings()
		{
			// Creates the elements declared in the XAML, so named elements exist only after this
			// call.
			InitializeComponent();
		}
	}
}

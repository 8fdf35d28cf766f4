/*
 * A dialog whose markup is compiled at build time; its constructor passes HideDirection.Down to
 * the animated dialog base, then loads the XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PlaylistSelectorDialog : FormsHelper.Controls.AnimatedDialogBase
	{
		public PlaylistSelectorDialog() : base(FormsHelper.Controls.HideDirection.Down)
		{
			// Controls named in the XAML stay null until this call builds them.
			InitializeComponent ();
		}
	}
}

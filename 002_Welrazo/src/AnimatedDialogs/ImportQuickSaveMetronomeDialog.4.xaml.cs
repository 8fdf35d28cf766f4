using FormsHelper.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImportQuickSaveMetronomeDialog : AnimatedDialogBase
	{
	}
}

using FormsHelper.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
	public partial class ImportQuickSaveMetronomeDialog : AnimatedDialogBase
	{
	}
}

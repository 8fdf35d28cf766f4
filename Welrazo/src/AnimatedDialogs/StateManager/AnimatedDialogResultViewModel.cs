/*
 * Dialog view model holding the completion source through which the dialog returns its result.
 */
using System.Threading.Tasks;
using FormsHelper.Mvvm;

namespace Welrazo.AnimatedDialogs.StateManager
{
    public class AnimatedDialogResultViewModel<TResult> : ViewModelBase
    {
        public TaskCompletionSource<TResult> DialogResultTaskCompletionSource { get; set; }
    }
}

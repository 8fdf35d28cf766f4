/*
 * Declares how an animated dialog is hosted in the current page's root grid. A factory creates it,
 * with row and column spans defaulting to 0, and it can then be opened, opened for a typed result,
 * closed or rebound. Animation times default to 300 milliseconds, the same value as
 * CrossPlatformConstants.AnimatedDialogAnimationTime.
 */
using System;
using System.Threading.Tasks;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.AnimatedDialogs.StateManager
{
    public interface IAnimatedDialogStateManager : IDisposable
    {
        bool IsDialogOpened { get; }

        Task InitializeInCurrentGridRootPage(Func<AnimatedDialogBase> animatedDialogFactory, int customRowSpan = 0, int customColumnSpan = 0);

        Task OpenDialog(ViewModelBase viewModel = null, uint animationTimeMilliseconds = 300);

        Task<TResult> OpenDialogForResult<TResult>(AnimatedDialogResultViewModel<TResult> viewModel = null, uint animationTimeMilliseconds = 300);

        Task CloseDialog(uint animationTimeMilliseconds = 300);

        void ChangeBindingContext(ViewModelBase viewModel);
    }
}

/*
 * Attaches one animated dialog to the grid of the current root page and runs its open, close and
 * result flow. InitializeInCurrentGridRootPage builds the dialog from a factory and adds it to the
 * grid on the main thread. The open methods then set its binding context, raise it above its
 * siblings and animate it in. OpenDialogForResult gives a completion source to the view model and
 * waits on it before closing. Dispose removes the dialog from the grid and keeps the view model of
 * a plainly opened dialog, so the next initialization reopens it.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

using Welrazo.ApplicationPages;
using Welrazo.ExceptionsReporting;

using FormsHelper.Controls;
using FormsHelper.Mvvm;
using FormsHelper.Utils;

namespace Welrazo.AnimatedDialogs.StateManager
{
    public class AnimatedDialogStateManager : IAnimatedDialogStateManager, System.IDisposable
    {
        /// <summary>
        /// Kept after Dispose so the next initialization can compare the page it finds against it.
        /// </summary>
        private IGridRootPage _parentGridRootPage;
        /// <summary>
        /// Null until attached and again after Dispose; the open and close methods do nothing while
        /// it is null.
        /// </summary>
        private AnimatedDialogBase _managedDialog;
        /// <summary>
        /// Set by Dispose and cleared by CloseDialog; when it is not null, the next attach reopens
        /// the dialog with this view model.
        /// </summary>
        private ViewModelBase _previouslyOpenedViewModel;

        /// <summary>
        /// Tells Dispose whether to keep the view model: result dialogs are not kept.
        /// </summary>
        private bool _isOpenedForResult;

        public bool IsDialogOpened => _managedDialog?.IsOpened == true;

        public AnimatedDialogStateManager()
        {
            _previouslyOpenedViewModel = null;
        }

        /// <summary>
        /// A span of zero is replaced by the root grid's row or column count.
        /// </summary>
        public Task InitializeInCurrentGridRootPage(System.Func<AnimatedDialogBase> animatedDialogFactory,
            int customRowSpan = 0, int customColumnSpan = 0)
        {
            try
            {
                void AttachDialog()
                {
                    // An attached dialog is left alone, so repeated calls add at most one dialog
                    // until Dispose clears it.
                    if (_managedDialog == null)
                    {
                        // The || binds after the &&s, so the parent is replaced only when none is
                        // set yet, or when the found page is a different instance of the same
                        // class. A found page of another class leaves the old parent in place.
                        var foundRootPage = FindCurrentGridRootPage();

                        // Either set the new root page or look for new if the previous isn't the same page class
                        if (_parentGridRootPage == null
                            || foundRootPage != null
                            && foundRootPage != _parentGridRootPage
                            && foundRootPage.GetType() == _parentGridRootPage.GetType())
                            _parentGridRootPage = foundRootPage;

                        // With no known root page nothing is attached and _managedDialog stays
                        // null.
                        if (_parentGridRootPage != null)
                        {
                            _managedDialog = animatedDialogFactory();

                            // Example: a root grid with three row definitions and no custom span
                            // gives a row span of 3. A grid with none gives 0, and the span is
                            // then left unset.
                            if (customRowSpan == 0)
                                customRowSpan = _parentGridRootPage.GridRootLayout?.RowDefinitions.Count ?? 0;
                            if (customColumnSpan == 0)
                                customColumnSpan = _parentGridRootPage.GridRootLayout?.ColumnDefinitions.Count ?? 0;

                            // The grid is changed on the main thread because AttachDialog may run
                            // on a pool thread through Task.Run.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Checked again because Dispose may clear the dialog before this
                                // queued callback runs.
                                if (_managedDialog != null)
                                {
                                    _parentGridRootPage.GridRootLayout?.Children.Add(_managedDialog);

                                    // Use infinite spans by default when custom spans are not specified to augment mobile screen usage
                                    if (customRowSpan > 0)
                                        Grid.SetRowSpan(_managedDialog, customRowSpan);
                                    if (customColumnSpan > 0)
                                        Grid.SetColumnSpan(_managedDialog, customColumnSpan);

                                    // Reopening is queued as a separate main-thread action instead
                                    // of running inside this one.
                                    if (_previouslyOpenedViewModel != null)
                                    {
                                        // Re-open previously opened dialog
                                        Device.BeginInvokeOnMainThread(() => { OpenDialog(_previouslyOpenedViewModel); });
                                    }
                                }
                            });
                        }
                    }
                }

                //Workaround for UWP
                if (Device.RuntimePlatform != "UWP")
                    return Task.Run(AttachDialog);

                // On UWP, attaching runs inline and the completed task below is returned.
                AttachDialog();
            }
            catch (System.Exception exception)
            {
                // Logged without awaiting, so the method still returns a completed task.
                exception.LogException(nameof(AnimatedDialogStateManager)).ConfigureAwait(false);
            }
            
            return Task.FromResult(true);
        }

        /// <summary>
        /// Checks the main page first, then the current page of a details navigator; returns null
        /// if neither implements IGridRootPage.
        /// </summary>
        private IGridRootPage FindCurrentGridRootPage()
        {
            IGridRootPage result = null;

            // Try to find any page explicitly implementing IGridRootPage
            if (Application.Current.MainPage is IGridRootPage gridRootPage)
            {
                result = gridRootPage;
            }
            // If not found directly, try to find IGridRootPage implementation inside a details navigator instance
            else if (Application.Current.MainPage is IDetailsPartNavigator detailsPartNavigator)
            {
                if (detailsPartNavigator.CurrentPage is IGridRootPage previouslyDetailsPage)
                {
                    result = previouslyDetailsPage;
                }
            }

            return result;
        }

        public async Task OpenDialog(ViewModelBase viewModel = null, uint animationTimeMilliseconds = 300)
        {
            try
            {
                if (_managedDialog != null)
                {
                    // A null view model keeps the binding context the dialog already has.
                    if (viewModel != null)
                    {
                        _managedDialog.BindingContext = viewModel;
                    }

                    // Force the dialog to show on top of all in case of workarounds for UWP
                    (_managedDialog.Parent as Layout)?.RaiseChild(_managedDialog);

                    // Marks a plain open, so Dispose will keep this view model for reopening.
                    _isOpenedForResult = false;
                    
                    await _managedDialog.OpenDialog(animationTimeMilliseconds);
                }
            }
            catch (System.Exception exception)
            {
                await exception.LogException(nameof(AnimatedDialogStateManager)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns default(TResult) when no dialog is attached or when any step throws.
        /// </summary>
        public async Task<TResult> OpenDialogForResult<TResult>(AnimatedDialogResultViewModel<TResult> viewModel = null, uint animationTimeMilliseconds = 300)
        {
            TResult result = default;

            try
            {
                if (_managedDialog != null)
                {
                    var tcs = new TaskCompletionSource<TResult>();
                    viewModel.DialogResultTaskCompletionSource = tcs;

                    if (viewModel != null)
                    {
                        _managedDialog.BindingContext = viewModel;
                    }

                    // Force the dialog to show on top of all in case of workarounds for UWP
                    (_managedDialog.Parent as Layout)?.RaiseChild(_managedDialog);

                    _isOpenedForResult = true;
                    
                    await _managedDialog.OpenDialog(animationTimeMilliseconds);
                    // Waits until the view model completes the source; the dialog stays open until
                    // then.
                    result = await tcs.Task;
                    
                    // The dialog closes itself once a result arrives, so callers do not call
                    // CloseDialog.
                    await CloseDialog(animationTimeMilliseconds);
                }
            }
            catch (System.Exception exception)
            {
                await exception.LogException(nameof(AnimatedDialogStateManager)).ConfigureAwait(false);
            }

            return result;
        }

        public async Task CloseDialog(uint animationTimeMilliseconds = 300)
        {
            try
            {
                if (_managedDialog != null)
                {
                    _managedDialog.BindingContext = null;
                    // Clearing the saved view model stops a later initialization from reopening a
                    // closed dialog.
                    _previouslyOpenedViewModel = null;

                    await _managedDialog.CloseDialog(animationTimeMilliseconds);
                }
            }
            catch (System.Exception exception)
            {
                await exception.LogException(nameof(AnimatedDialogStateManager)).ConfigureAwait(false);
            }
        }

        public void ChangeBindingContext(ViewModelBase viewModel)
        {
            // Swaps the view model without raising or animating the dialog.
            if (_managedDialog != null && viewModel != null)
            {
                _managedDialog.BindingContext = viewModel;
            }
        }

        public void Dispose()
        {
            try
            {
                if (_parentGridRootPage != null && _managedDialog != null)
                {
                    // Only a dialog opened through OpenDialog is remembered.
                    if (_managedDialog.IsOpened && !_isOpenedForResult)
                    {
                        _previouslyOpenedViewModel = _managedDialog.BindingContext as ViewModelBase;
                    }

                    _parentGridRootPage.GridRootLayout.Children.Remove(_managedDialog);

                    // Nulling the dialog lets the next initialization build a new one from its
                    // factory.
                    _managedDialog = null;
                }
            }
            catch (System.Exception exception)
            {
                // Logged without awaiting because Dispose is synchronous.
                exception.LogException(nameof(AnimatedDialogStateManager)).ConfigureAwait(false);
            }
        }
    }
}

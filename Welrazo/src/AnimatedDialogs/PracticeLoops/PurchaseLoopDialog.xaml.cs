/*
 * Animated dialog built from compiled XAML and handed a bottom hide direction; its close handler
 * lets a purchase-loop view model clean up, then closes the dialog.
 */
using System;
using Welrazo.ViewModels.PracticeLoops;
using FormsHelper.Controls;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PracticeLoops
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchaseLoopDialog : AnimatedDialogBase
    {
        #region INSTANCE METHODS

        public PurchaseLoopDialog() : base(HideDirection.Bottom)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void because it is an event handler; if the binding context is null or another
        /// type, cleanup is skipped and the dialog still closes.
        /// </summary>
        private async void CloseDialogClicked(object sender, EventArgs e)
        {
            // execute cleanup before closing the dialog
            if (BindingContext is PurchaseLoopDialogViewModel vm)
            {
                vm.ExecuteCleanupOnDialogClose();
            }

            // close the dialog
            await CloseDialog();
        }

        #endregion
    }
}

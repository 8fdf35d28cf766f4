/*
 * Code-behind for a filters dialog that passes its close clicks and switch changes on to its view
 * model, when the binding context is one, and then animates the dialog closed.
 */
using Welrazo.ViewModels.PracticeLoops;
using FormsHelper.Controls;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PracticeLoops
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PracticeLoopsBrowserFiltersDialog : AnimatedDialogBase
    {
        public PracticeLoopsBrowserFiltersDialog() : base() 
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is told before the close runs, and it gets the sender.
        /// </summary>
        async void CloseDialogClicked(object sender, EventArgs e)
        {
            (BindingContext as PracticeLoopsBrowserFiltersDialogViewModel)
                ?.NotifyDialogClosed(sender);

            await CloseDialog(300);
        }

        /// <summary>
        /// Only SettingsKey changes are passed on; any other switch property change is ignored.
        /// </summary>
        void OnSwitchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // check if SettingsKey property
            if (e.PropertyName == nameof(LabeledSwitch.SettingsKey))
            {
                (BindingContext as PracticeLoopsBrowserFiltersDialogViewModel)
                    ?.NotifyFilterSelectionChanged(sender);
            }
        }

    }
}

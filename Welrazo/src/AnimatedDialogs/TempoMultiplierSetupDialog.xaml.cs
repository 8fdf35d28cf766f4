/*
 * Code-behind for a compiled XAML dialog: the constructor builds its layout, and the hide handler
 * awaits closing the dialog with the value 300.
 */
using System;
using Welrazo.Helpers;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TempoMultiplierSetupDialog
    {
        public TempoMultiplierSetupDialog() : base()
        {
            // Builds the XAML-declared elements and event hookups, so it must run before the
            // dialog is used.
            InitializeComponent();
        }

        private async void HideDialogClicked(object sender, EventArgs e)
        {
            await CloseDialog(300);
        }
    }
}

/*
 * A dialog built from compiled XAML that closes itself through the base class's CloseDialog when
 * cancel is clicked.
 */
using FormsHelper.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudBackupDialogControl : AnimatedDialogBase
    {
        public CloudBackupDialogControl() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns void so it fits the event-handler signature while still awaiting the close.
        /// </summary>
        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await CloseDialog();
        }
    }
}

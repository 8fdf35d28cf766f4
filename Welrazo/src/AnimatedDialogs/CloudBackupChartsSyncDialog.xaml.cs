/*
 * A dialog built from compiled XAML that passes HideDirection.None to its animated base and closes
 * itself when the cancel button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudBackupChartsSyncDialog : FormsHelper.Controls.AnimatedDialogBase
    {
        public CloudBackupChartsSyncDialog()
            : base(FormsHelper.Controls.HideDirection.None)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses the event-handler signature, so it returns void and callers cannot await the close.
        /// </summary>
        async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await CloseDialog();
        }
    }
}

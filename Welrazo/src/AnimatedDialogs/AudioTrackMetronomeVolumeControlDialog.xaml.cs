/*
 * A dialog that slides off to the right when closed and holds the GridVolumes and GridBalances
 * panels. On a size change, the caller passes the new dimensions and the panels are placed side by
 * side when wider than tall, or stacked otherwise.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welrazo.Helpers;

using FormsHelper.Controls;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioTrackMetronomeVolumeControlDialog : AnimatedDialogBase
    {
        public AudioTrackMetronomeVolumeControlDialog ()
            : base (HideDirection.Right)
        {
            InitializeComponent ();
        }

        /// <summary>
        /// The handler is async void, so it returns to the event source before CloseDialog
        /// finishes.
        /// </summary>
        private async void HideDialogClicked (object sender, EventArgs e)
        {
            await CloseDialog ();
        }

        /// <summary>
        /// Only a strictly greater width counts as landscape: 800x600 puts the panels side by side,
        /// while 600x600 stacks them.
        /// </summary>
        public void ChangeSlidersOrientation (int recentWidth, int recentHeight)
        {
            if (recentWidth > recentHeight)
            {
                // The grid changes are queued on the main thread and take effect after this method
                // returns.
                Device.BeginInvokeOnMainThread (() =>
                {
                    Grid.SetRow (GridVolumes, 1);
                    Grid.SetColumn (GridVolumes, 0);
                    Grid.SetRow (GridBalances, 1);
                    Grid.SetColumn (GridBalances, 1);

                    // In landscape each panel spans rows 1 and 2, filling the height the stacked
                    // layout would share.
                    Grid.SetRowSpan (GridVolumes, 2);
                    Grid.SetRowSpan (GridBalances, 2);

                    Grid.SetColumnSpan (GridVolumes, 1);
                    Grid.SetColumnSpan (GridBalances, 1);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread (() =>
                {
                    Grid.SetRow (GridVolumes, 1);
                    Grid.SetColumn (GridVolumes, 0);
                    Grid.SetRow (GridBalances, 2);
                    Grid.SetColumn (GridBalances, 0);

                    Grid.SetRowSpan (GridVolumes, 1);
                    Grid.SetRowSpan (GridBalances, 1);

                    // When stacked, each panel spans both columns so it keeps the full width.
                    Grid.SetColumnSpan (GridVolumes, 2);
                    Grid.SetColumnSpan (GridBalances, 2);
                });
            }
        }
    }
}

/*
 * Code-behind for a dialog with a metronome name entry: closing drops entry focus and raises
 * OnPanelClosed, while focusing the bottom entry slides the dialog upward until focus leaves.
 */
using System;

using FormsHelper.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class ImportQuickSaveMetronomeDialog : AnimatedDialogBase
	{

        /// <summary>
        /// Raised with null event args when the hide control is clicked.
        /// </summary>
        public event EventHandler OnPanelClosed;


		public ImportQuickSaveMetronomeDialog () : base( HideDirection.Left )
		{
			InitializeComponent();
        }

    
        // ------------------------------------------------------------------------
        public void UnfocusEntry()
        {
            EntryMetronomeName?.Unfocus();
        }
        
        // ------------------------------------------------------------------------
        void HideDialogClicked( object sender, EventArgs e )
        {
            UnfocusEntry();
            // Focus is dropped before raising the event, so handlers see the entry already
            // unfocused.
            OnPanelClosed?.Invoke( this, null );
        }
 
        // ------------------------------------------------------------------------
        async void BottomEntryFocused( object sender, FocusEventArgs e )
        {
            // Keeps the horizontal offset and moves up by half the current height over 250 ms; a
            // dialog 600 units tall ends at Y -300.
            await this.TranslateTo( TranslationX, -Height/2, 250, Easing.Linear );
        }
        
        // ------------------------------------------------------------------------
        async void BottomEntryUnfocused( object sender, FocusEventArgs e )
        {
            // Returns to vertical offset 0, undoing the shift from BottomEntryFocused.
            await this.TranslateTo( TranslationX, 0, 250, Easing.Linear );
        }
 
	}
}

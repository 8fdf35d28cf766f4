/*
 * Code-behind for a compiled XAML dialog that passes its cancel button click on to subscribers
 * through the OnCancelClicked event.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SaveShareMetronomeOptionsDialog
    {
        public event System.EventHandler OnCancelClicked;

        public SaveShareMetronomeOptionsDialog() : base(0)
        {
            InitializeComponent();
        }

        void OnCancelButtonClicked(object sender, System.EventArgs e)
        {
            // The null-conditional call does nothing when no handler is attached, and handlers
            // receive null rather than an EventArgs instance.
            OnCancelClicked?.Invoke(this, null);
        }
    }
}

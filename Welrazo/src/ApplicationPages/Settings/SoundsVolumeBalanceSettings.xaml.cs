/*
 * A tabbed settings page whose tabs and content come entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundsVolumeBalanceSettings : TabbedPage
    {
        public SoundsVolumeBalanceSettings()
        {
            // Builds the XAML-declared tabs; anything referencing named XAML elements must come
            // after this call.
            InitializeComponent();
        }
    }
}

/*
 * Tabbed settings page whose tabs and layout are defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class RecordingSettings : TabbedPage
  {
    public RecordingSettings()
    {
      // Builds the XAML-defined tabs; named elements are null before this call.
      InitializeComponent();
    }
  }
}

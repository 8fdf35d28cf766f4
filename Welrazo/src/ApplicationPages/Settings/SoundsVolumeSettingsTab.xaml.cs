using Welrazo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SoundsVolumeSettingsTab : ContentPage
  {
    private ViewModels.Settings.SoundsVolumeSettingsViewModel _vm = null;

    public SoundsVolumeSettingsTab()
    {
      InitializeComponent();

      _vm = new ViewModels.Settings.SoundsVolumeSettingsViewModel();
      // The XAML sliders, percent labels and test commands all bind against this view model.
      BindingContext = _vm;
    }

    /// <summary>
    /// This function is called when the screen appears
    /// </summary>
    protected override void OnAppearing()
    {
      base.OnAppearing();

      // Runs on every appearance because OnDisappearing disposes the engine each time the tab is
      // left.
      _vm.InitializeSpeechEngine();
    }

    /// <summary>
    /// This function is called when the page disappears
    /// </summary>
    protected override void OnDisappearing()
    {
      base.OnDisappearing();

      // Stop the player (if playing)
      _vm.DisposeMetronome();
      // Paired with InitializeSpeechEngine in OnAppearing, so the engine is rebuilt whenever the
      // tab returns.
      _vm.DisposeSpeechEngine();

      // Broadcast the event
      MessagingCenter.Send<Page>(this, "OnQuickSettingsMenuChanging");

      // Mark the sound set as dirty'
      StaticValues.IsMetronomeSoundSetDirty = true;
    }
  }
}

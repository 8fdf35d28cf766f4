/*
 * Speech synthesis settings page. The constructor binds a view model built with the page's
 * navigation. Each time the page appears, it awaits the view model's license setup, gets a speech
 * engine, sets its locale, volume and pan from stored settings, and initializes it. The engine is
 * disposed when the page disappears, so a new one is fetched on each appearance. A test button
 * speaks the entry text, and once the page has first appeared, toggling the synthesis switch
 * broadcasts a change message.
 */
namespace Welrazo.ApplicationPages.Settings
{
    using System;
    using Welrazo.Helpers;
    using Welrazo.Strings;
    using Shared.PlatformComponents.TextToSpeech.Interfaces;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeechSettings : ContentPage
    {
        private ISpeechEngine speechEngine;
        private ViewModels.Settings.SpeechSettingsViewModel vm;
        /// <summary>
        /// Stays false until the first OnAppearing has configured and initialized the engine, and
        /// is never reset. Toggle events raised before then do not send the change message.
        /// </summary>
        private volatile bool hasInitialized;

        public SpeechSettings()
        {
            this.InitializeComponent();

            this.vm = new ViewModels.Settings.SpeechSettingsViewModel(
                this.Navigation);
            this.BindingContext = this.vm;

            this.hasInitialized = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await this.vm.InitializeAudioPrompterLicense();

            this.speechEngine = DependencyResolver.GetSpeechEngine();

            this.speechEngine?.SetLocale(AppResources.Culture.Name);
            this.speechEngine.Volume = StaticValues.Settings.SpeechSynthesisVolumePercent;
            // Pan follows the metronome balance: Left gives -1, Right gives 1, and any other value
            // centers it at 0.
            switch (StaticValues.Settings.MetronomeSoundBalance)
            {
                case Enums.MetronomeSoundBalance.Left:
                    this.speechEngine.Pan = -1;
                    break;
                case Enums.MetronomeSoundBalance.Right:
                    this.speechEngine.Pan = 1;
                    break;
                default:
                    this.speechEngine.Pan = 0;
                    break;
            }
            this.speechEngine?.Initialize();
            this.hasInitialized = true;

            StaticHelpers.SetBannerAdVisibility(
                this,
                StaticHelpers.HasAdsTurnedOff(), 
                50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Released each time the page is hidden, so OnAppearing must fetch and initialize a
            // fresh engine.
            this.speechEngine?.Dispose();
        }

        private void TestSpeechSynthesis_Clicked(object sender, EventArgs e)
        {
            // Empty or whitespace-only text is not spoken.
            if (!string.IsNullOrWhiteSpace(this.TbSpeechTestText.Text))
                this.speechEngine?.Speak(this.TbSpeechTestText.Text);
        }

        private void OnSwitchSpeechSynthesisEntry_ToggledChanged(
            object sender, ToggledEventArgs e)
        {
            if (!this.hasInitialized)
                return;

            MessagingCenter.Send<Page>(this, 
                "OnQuickSettingsMenuChanging");
        }
    }
}

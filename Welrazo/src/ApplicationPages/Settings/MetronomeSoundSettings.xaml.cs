namespace Welrazo.ApplicationPages.Settings
{
    using System;
    using Welrazo.Enums;
    using Welrazo.Helpers;
    using Welrazo.ViewModels.Settings;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeSoundSettings : TabbedPage
    {
        /// <summary>
        /// Single view model shared by all three tabs through the page's binding context; each tab
        /// switch tells it which sound type is active.
        /// </summary>
        private MetronomeSoundSettingsViewModel vm;

        public MetronomeSoundSettings()
        {
            InitializeComponent();

            this.vm = new MetronomeSoundSettingsViewModel();
            this.BindingContext = vm;
            // Subscribed once per page instance, so tab switches re-run the same setup that
            // OnAppearing does.
            this.CurrentPageChanged += this.MetronomeSoundSettings_CurrentPageChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-syncs the view model and scroll position with whichever tab is selected each time
            // the page comes into view.
            this.InitializeCurrentTab();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Set on every disappearance, whether or not any sound was changed.
            StaticValues.IsMetronomeSoundSetDirty = true;
        }

        private void MetronomeSoundSettings_CurrentPageChanged(object sender, EventArgs e)
        {
            this.InitializeCurrentTab();
        }

        private void InitializeCurrentTab()
        {
            ViewModels.Settings.MetronomeSoundViewModel i = null;
            // The cast requires every child page to be a MetronomeSoundSelectionTab; a null
            // CurrentPage matches no tab and changes nothing.
            if ((MetronomeSoundSelectionTab)this.CurrentPage == this.TabCowbell)
            {
                i = this.vm.ChangeSoundTypeTab(MetronomeSoundType.Cowbell);
                // Scrolls the list to the item the view model returned for the newly active sound
                // type.
                this.TabCowbell.ScrollListTo(i);
            }

            if ((MetronomeSoundSelectionTab)this.CurrentPage == this.TabAccent)
            {
                i = this.vm.ChangeSoundTypeTab(MetronomeSoundType.Accent);
                this.TabAccent.ScrollListTo(i);
            }

            if ((MetronomeSoundSelectionTab)this.CurrentPage == this.TabHelper)
            {
                i = this.vm.ChangeSoundTypeTab(MetronomeSoundType.Helper);
                this.TabHelper.ScrollListTo(i);
            }
        }
    }
}

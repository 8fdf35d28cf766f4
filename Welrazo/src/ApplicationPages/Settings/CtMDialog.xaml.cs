/*
 * Hosts three metronome sound tabs bound to one shared view model. On appearing and on each tab
 * switch, the current tab's sound type is passed to the view model, and that tab's list scrolls to
 * the returned sound; leaving the page marks the sound set dirty.
 */
namespace Welrazo.ApplicationPages.Settings
{
	using Welrazo.ViewModels.Settings;
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class SoundSettings : Xamarin.Forms.TabbedPage
	{
		/// <summary>
		/// Created once per page and shared by every tab through the binding context.
		/// </summary>
		private Welrazo.ViewModels.Settings.MetronomeSoundSettingsViewModel vm;
		
		public SoundSettings()
		{
			this.InitializeComponent();
			this.vm = new Welrazo.ViewModels.Settings.MetronomeSoundSettingsViewModel();
			this.BindingContext = this.vm;
			this.CurrentPageChanged += SoundSettings_CurrentPageChanged;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			InitializeCurrentTab();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Set on every disappearance, even if no sound was changed.
			Welrazo.Helpers.StaticValues.IsMetronomeSoundSetDirty = true;
		}

		void SoundSettings_CurrentPageChanged(object sender, EventArgs e)
		{
			InitializeCurrentTab();
		}

		void InitializeCurrentTab()
		{
			MetronomeSoundViewModel sound = null;

			// If the current page is none of the three tabs, nothing is selected or scrolled.
			if (this.CurrentPage == this.TabCowbell)
			{
				sound = this.vm.ChangeSoundTypeTab(Welrazo.Enums.MetronomeSoundType.Cowbell);
				this.TabCowbell.ScrollListTo(sound);
			}

			if (this.CurrentPage == this.TabAccent)
			{
				sound = this.vm.ChangeSoundTypeTab(Welrazo.Enums.MetronomeSoundType.Accent);
				this.TabAccent.ScrollListTo(sound);
			}

			if (this.CurrentPage == this.TabHelper)
			{
				sound = this.vm.ChangeSoundTypeTab(Welrazo.Enums.MetronomeSoundType.Helper);
				this.TabHelper.ScrollListTo(sound);
			}
		}
	}
}

/*
 * Builds the template that shows each price offer as a styled button which, when tapped, runs the
 * page's purchase command with that offer as its parameter.
 */
using Welrazo.Models;
using Shared.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Button = Xamarin.Forms.Button;

namespace Welrazo.ApplicationPages.Settings
{
	public partial class OfflineModeSettings : ContentPage
	{
		private DataTemplate CreatePriceOfferTemplate()
		{
			return new DataTemplate(() =>
			{
				var button = new FormattedTextButton
				{
					Style = (Style)FindStaticResource("SmallFormattedTextButtonMenuStyle"),
					BackgroundColor = (Color)FindStaticResource("PrimaryDark")
				};

				button.SetBinding(FormattedTextButton.FormattedTextProperty,
					new Binding(nameof(OfflineModeSettingsPriceOfferModel.PurchaseButtonFormattedText)));
				// Each button's own binding context is the offer item, so the command is reached
				// through GridRoot's binding context instead.
				button.SetBinding(Button.CommandProperty,
					new Binding("BindingContext.PurchaseProductOfferTappedCommand", source: GridRoot));
				// The "." path passes the whole bound offer to the command.
				button.SetBinding(Button.CommandParameterProperty, new Binding("."));

				return button;
			});
		}

		private object FindStaticResource(string key)
		{
			object value;
			// Resources defined on the page take precedence over application-wide ones.
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;

			return Application.Current.Resources[key];
		}
	}
}

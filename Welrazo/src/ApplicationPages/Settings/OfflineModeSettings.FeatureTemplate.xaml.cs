/*
 * Builds an item template that shows each offline-mode purchase option feature as a license
 * feature view bound to its feature model.
 */
using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Shared.CameraControl;
using Welrazo.Models;
using Welrazo.CustomControls.Licensing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    public partial class OfflineModeSettings : ContentPage
    {
        //*************************************************
        #region - Methods
        //*************************************************

        private DataTemplate CreatePurchaseOptionFeatureTemplate()
        {
            // The factory runs for each rendered item, so every item gets its own view.
            return new DataTemplate(() =>
            {
                var featureView = new LicenseFeatureView();
                // These paths resolve against each item's binding context, and nameof keeps them
                // in step if the model properties are renamed.
                featureView.SetBinding(LicenseFeatureView.ShortDescriptionProperty, nameof(OfflineModeSettingsPurchaseOptionFeatureModel.ShortDescription));
                featureView.SetBinding(LicenseFeatureView.LongDescriptionProperty, nameof(OfflineModeSettingsPurchaseOptionFeatureModel.LongDescription));
                featureView.SetBinding(LicenseFeatureView.HasLongDescriptionProperty, nameof(OfflineModeSettingsPurchaseOptionFeatureModel.HasLongDescription));
                // Uses GridRoot as the source and reads the command from its BindingContext, not
                // from the item.
                featureView.SetBinding(LicenseFeatureView.InfoIconTappedCommandProperty, new Binding("BindingContext.OnFeatureInfoIconTappedCommand", source: GridRoot));
                return featureView;
            });
        }

        #endregion
    }
}

using Welrazo.Licensing.Features;
using Welrazo.Strings;
using FormsHelper.Utils;
using Shared.Billing.Abstractions;
using System;
using Xamarin.Forms;

namespace Welrazo.Models
{
  public class OfflineModeSettingsPriceOfferModel
  {
    public OfflineModeSettingsPurchaseOptionModel ParentProduct { get; set; }
    /// <summary>
    /// This can be null while HasAnySubscriptionOwned is true, because the two fields are set
    /// independently.
    /// </summary>
    public string OwnedProductId { get; set; } // An owned product identifier. Null if product isn't owned.
    public string OfferId { get; set; } // An offer ID within a parent product that has a price and a billing period.
    public string CurrencyCode { get; set; }
    public string LocalizedPrice { get; set; } // A price string, for example $4.99, with correct currency symbol.
    public decimal Price { get; set; } // A price in decimal format, localized according to the current user and region.
    public string PromotionalLocalizedPrice { get; set; }
    public decimal? PromotionalPrice { get; set; }
    public BillingPeriod BillingPeriod { get; set; } // A billing period of a subscription plan or a non-consumble product one time purchase.
    /// <summary>
    /// Takes priority over any promotion when the button text is built.
    /// </summary>
    public bool HasAnySubscriptionOwned { get; set; } // Determines whether user has any android subscription purchased. (This is needed in order to be able to change the android subscription as it can cause abuse).

    /// <summary>
    /// Reads font sizes and colours from application resources by key. A missing key throws, and a
    /// wrongly typed resource makes the cast fail, so this is usable only after Application.Current
    /// has loaded those resources.
    /// </summary>
    public FormattedString PurchaseButtonFormattedText // "P2 1.29€" or "30.2.-3.3 1.29€ P3 1€/měsíc" or "1.29€/měsíc" or "1.29€/týden". For the pricing see business defintions!
    {
      get
      {
        double buttonFontSizeMicro = (double)Application.Current.Resources["LabelVerySmallFontSize"];
        double buttonFontSize = (double)Application.Current.Resources["LabelSmallFontSize"];
        double priceFontSize = (double)Application.Current.Resources["LabelMediumFontSize"];
        Color labelColor = (Color)Application.Current.Resources["FontWhite"];
        Color priceLabelColor = (Color)Application.Current.Resources["FontAccentedWhite"];
        FormattedStringBuilder formattedStringBuilder = new FormattedStringBuilder(buttonFontSize, labelColor);

        // An owner sees a "change" label with the regular price only; the promotional price is
        // never shown in that case.
        if (HasAnySubscriptionOwned)
        {
          return formattedStringBuilder
            .AppendNormalText(AppResources.SubscriptionManagementChange + " ")
            .AppendBoldText(LocalizedPrice, priceFontSize, priceLabelColor) // Android subscription change must happen dynamically immediatelly after purchase is complete with update subscription <- new offlinemodepricemodel <- GoogleBilling.QueryProducts, hence a promotional number 2 is 2nd subscription tier aka original price as a business defintion.
            .AppendNormalText(StringifyBillingPeriod(BillingPeriod))
            .Build();
        }
        else
        {
          // An empty promotional string counts as no promotion, even when PromotionalPrice has a
          // value.
          if (!string.IsNullOrEmpty(PromotionalLocalizedPrice))
          {
            return formattedStringBuilder
              .AppendBoldText(AppResources.Promotion + Environment.NewLine, buttonFontSizeMicro, priceLabelColor)
              .AppendNormalText(LocalizedPrice, TextDecorations.Strikethrough, labelColor)
              .AppendBoldText(" " + PromotionalLocalizedPrice, priceFontSize, priceLabelColor)
              .AppendNormalText(StringifyBillingPeriod(BillingPeriod))
              .Build();
          }
          else
          {
            return formattedStringBuilder
              .AppendBoldText(LocalizedPrice, priceFontSize, priceLabelColor)
              .AppendNormalText(StringifyBillingPeriod(BillingPeriod))
              .Build();
          }
        }
      }
    }
    public string ParentProductId { get { return ParentProduct?.ProductId; } }
    /// <summary>
    /// Unlike ParentProductId, this throws when ParentProduct is null.
    /// </summary>
    public LicenseKind ParentLicenseKind { get { return ParentProduct.LicenseKind; } }

    private static string StringifyBillingPeriod(BillingPeriod billingPeriod)
    {
      if (billingPeriod == BillingPeriod.Month)
      {
        return " / " + AppResources.BillingPeriodMonth;
      }
      else if (billingPeriod == BillingPeriod.Year)
      {
        return " / " + AppResources.BillingPeriodYear;
      }
      else if (billingPeriod == BillingPeriod.None || billingPeriod == BillingPeriod.Consumble)
      {
        return " " + AppResources.BillingPeriodSinglePurchase;
      }
      else
      {
        // Any other billing period gets no suffix, leaving only the price text.
        return string.Empty;
      }
    }
  }
}

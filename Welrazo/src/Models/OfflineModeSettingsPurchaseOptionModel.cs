/*
 * Purchasable product shown in the offline mode settings. It carries its license kind, bonus
 * points, feature lines, price offers, marketing text and a short display order value.
 */
using Welrazo.Licensing.Features;
using System.Collections.Generic;

namespace Welrazo.Models
{
  public class OfflineModeSettingsPurchaseOptionModel
  {
    public string ProductId { get; set; }
    public string ProductNameHeader { get; set; }
    public string ProductNameDetails { get; set; }
    public LicenseKind LicenseKind { get; set; }
    public int WelrazoPointsBonusAmount { get; set; }
    public List<OfflineModeSettingsPurchaseOptionFeatureModel> Features { get; set; }
    public List<OfflineModeSettingsPriceOfferModel> PriceOffers { get; set; }
    public string MarketingText { get; set; }

    public short DisplayOrder { get; set; }
  }
}

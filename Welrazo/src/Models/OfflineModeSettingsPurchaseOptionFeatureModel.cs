/*
 * Immutable feature line for a purchase option, with a short text and an optional long one.
 * HasLongDescription is false when the long text is null or empty.
 */
namespace Welrazo.Models
{
  public sealed class OfflineModeSettingsPurchaseOptionFeatureModel
  {
    public string ShortDescription { get; }
    public string LongDescription { get; }
    public bool HasLongDescription { get { return !string.IsNullOrEmpty(LongDescription); } }

    public OfflineModeSettingsPurchaseOptionFeatureModel(string shortDescription, string longDescription)
    {
      ShortDescription = shortDescription;
      LongDescription = longDescription;
    }
  }
}

/*
 * Holds one product feature with its formatted descriptions, display order, optional numeric limit
 * and visibility, as LicenseManager builds it from that feature's attributes.
 */
using Welrazo.Licensing.Features;

namespace Welrazo.Licensing.Models
{
    public class FeatureDetails
    {
        public ProductFeatures ProductFeature { get; }
        public string ShortDescription { get; }
        public string LongDescription { get; }
        public int DisplayOrder { get; }
        public int? ConstraintValue { get; }
        /// <summary>
        /// Unlike the other properties, IsVisible can be changed after construction.
        /// </summary>
        public bool IsVisible { get; set; }

        public FeatureDetails(
            ProductFeatures productFeature,
            string shortDescription,
            string longDescription,
            int displayOrder,
            int? constraintValue,
            bool isVisible)
        {
            ProductFeature = productFeature;
            ShortDescription = shortDescription;
            LongDescription = longDescription;
            DisplayOrder = displayOrder;
            ConstraintValue = constraintValue;
            IsVisible = isVisible;
        }
    }
}

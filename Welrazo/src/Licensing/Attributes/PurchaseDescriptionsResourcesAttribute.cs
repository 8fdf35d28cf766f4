/*
 * Names the resource strings that hold a feature enum field's short and long descriptions, each
 * with one optional value to insert into the text.
 */
using System;

namespace Welrazo.Licensing.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PurchaseDescriptionsResourcesAttribute : Attribute
    {
        public string ShortDescriptionResourceName { get; }
        public string LongDescriptionResourceName { get; }

        /// <summary>
        /// LicenseManager passes each value as the only argument to string.Format, so the matching
        /// resource text refers to it as {0}; it is used only when that resource exists.
        /// </summary>
        public object ShortDescriptionResourceInterpolationParameter { get; }
        public object LongDescriptionResourceInterpolationParameter { get; }

        public PurchaseDescriptionsResourcesAttribute(
            string shortDescriptionResourceName
            , string longDescriptionResourceName = null
            , object shortDescriptionResourceInterpolationParameter = null
            , object longDescriptionResourceInterpolationParameter = null)
        {
            ShortDescriptionResourceName = shortDescriptionResourceName;
            LongDescriptionResourceName = longDescriptionResourceName;
            ShortDescriptionResourceInterpolationParameter = shortDescriptionResourceInterpolationParameter;
            LongDescriptionResourceInterpolationParameter = longDescriptionResourceInterpolationParameter;
        }
    }
}

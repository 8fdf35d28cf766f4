/*
 * Carries what is needed to render and track one ad: titles, texts, colors, an icon with its size
 * and extension, a click URL and a display weight.
 */
using System;

namespace ApiClient.DTO.AdsConfiguration
{
    public class AdConfigurationDTO : DTOBase
    {
        public Guid Id { get; set; }

        public Guid AdVendorId { get; set; }

        public Guid AdCategoryId { get; set; }

        /// <summary>
        /// Helps control if client app cached versions should be overwritten by new versions.
        /// </summary>
        public int Version { get; set; }

        public string Title1 { get; set; }

        public string Title2 { get; set; }

        public string Text1 { get; set; }

        public string Text2 { get; set; }

        public string Text3 { get; set; }

        public string Text4 { get; set; }

        /// <summary>
        /// A decimal, so weights can be fractional.
        /// </summary>
        public decimal DisplayWeight { get; set; }

        public string ClickUrl { get; set; }

        public string BackgroundColor { get; set; }

        public string TitleFontColor { get; set; }

        public string TextFontColor { get; set; }

        /// <summary>
        /// The icon arrives inline as raw bytes; IconFileExtension gives its file type, and
        /// IconWidth and IconHeight give its size.
        /// </summary>
        public byte[] IconBinary { get; set; }

        public string IconFileExtension { get; set; }

        public int IconWidth { get; set; }

        public int IconHeight { get; set; }
    }
}

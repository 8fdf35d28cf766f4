/*
 * Body of ReportAdClick: which ad configuration was clicked, when, and in which country.
 */
namespace ApiClient.DTO.AdsReporting
{
    public class AdClickDTO : DTOBase
    {
        public System.Guid AdConfigurationId { get; set; }

        public System.DateTime ClickDate { get; set; }

        public string ClickCountryCode { get; set; }
    }
}

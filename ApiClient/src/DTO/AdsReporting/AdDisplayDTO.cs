/*
 * Body of ReportAdDisplay: which ad configuration was shown, when, and in which country.
 */
namespace ApiClient.DTO.AdsReporting
{
    public class AdDisplayDTO : DTOBase
    {
        public System.Guid AdConfigurationId { get; set; }

        public System.DateTime DisplayDate { get; set; }

        public string DisplayCountryCode { get; set; }
    }
}

/*
 * Flat brand record mapped from JSON; unlike Brand it carries CountryName but has no constraint
 * list and no CSV helper, so every field is a plain string.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class BrandModel
    {
        [JsonProperty("BrandName")]
        public string BrandName { get; set; }
        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
        [JsonProperty("CountryName")]
        public string CountryName { get; set; }
        [JsonProperty("ServiceName")]
        public string ServiceName { get; set; }
        [JsonProperty("PaymentType")]
        public string PaymentType { get; set; }
        [JsonProperty("TemplateUrl")]
        public string TemplateUrl { get; set; }
    }
}

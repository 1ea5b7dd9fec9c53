/*
 * Wraps one TopupFee; its fields lack JsonProperty, so Json.NET maps them by property name.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class TopupFeeResult
    {
        [JsonProperty("TopupFee")]
        public TopupFee TopupFee { get; set; }
    }

    public class TopupFee
    {
        public string ProductCode { get; set; }

        public decimal Fee { get; set; }
    }
}

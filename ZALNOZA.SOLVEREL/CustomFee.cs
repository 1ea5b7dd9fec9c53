/*
 * One fee entry as Newtonsoft.Json maps it: an integer id, the product's code and name, and a
 * decimal fee value with its minimum and maximum.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class CustomFee
    {
        [JsonProperty("FeeId")]
        public int FeeId { get; set; }
        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
        [JsonProperty("FeeValue")]
        public decimal FeeValue { get; set; }
        [JsonProperty("MinFee")]
        public decimal MinFee { get; set; }
        [JsonProperty("MaxFee")]
        public decimal MaxFee { get; set; }
    }
}

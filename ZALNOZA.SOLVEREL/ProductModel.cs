/*
 * Product offered to a customer, with amount, fee, allowed value range and a cancellable flag;
 * numeric fields default to 0 when missing.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class ProductModel
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }
        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
        [JsonProperty("CarrierProductSku")]
        public string CarrierProductSku { get; set; }
        [JsonProperty("Fee")]
        public decimal Fee { get; set; }
        /// <summary>
        /// MaxValue and MinValue are carried as data only; nothing here checks Amount against them.
        /// </summary>
        [JsonProperty("MaxValue")]
        public decimal MaxValue { get; set; }
        [JsonProperty("MinValue")]
        public decimal MinValue { get; set; }
        [JsonProperty("IsCancellable")]
        public bool IsCancellable { get; set; }
    }
}

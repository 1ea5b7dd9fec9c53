/*
 * PIN purchase request: a RequestId, one PinOrder with amount and product code, and untyped
 * metadata.
 */
using System;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class PinPayment
    {
        [JsonProperty("RequestId")]
        public string RequestId { get; set; }
        [JsonProperty("Order")]
        public PinOrder Order { get; set; }
        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }

    }

    /// <summary>
    /// Same two fields as Order, but a separate type used by PinPayment.
    /// </summary>
    public class PinOrder
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
    }
}

/*
 * Request body for an ILD payment: RequestId, phone and account numbers, one ILDOrder per product
 * with its amount, and untyped metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class ILDPaymentModel
    {
        [JsonProperty("RequestId")]
        public string RequestId { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("Order")]
        public List<ILDOrder> Order { get; set; }
        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }

    }

    /// <summary>
    /// Pairs an amount with a product code; it has the same two fields as Order, PinOrder and
    /// ProductOrder.
    /// </summary>
    public class ILDOrder
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
    }

}

/*
 * Payment request body: RequestId, customer name, phone and account numbers, a list of Order lines
 * and untyped metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class PaymentModel
    {
        [JsonProperty("RequestId")]
        public string RequestId { get; set; }
        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("Order")]
        public List<Order> Order { get; set; }
        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }
        
    }

    /// <summary>
    /// One order line; CancelledResult also uses it to report what was cancelled.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Decimal keeps currency amounts exact, so 10.10 stays 10.10.
        /// </summary>
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
    }
}

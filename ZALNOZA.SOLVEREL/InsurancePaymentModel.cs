/*
 * Insurance payment request: request ID, customer name, phone number, claim ID, a single
 * ProductOrder and untyped metadata.
 */
using System;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class InsurancePaymentModel
    {
        /// <summary>
        /// The JSON key is RequestID with a capital D, while PaymentModel and ILDPaymentModel use
        /// RequestId; Json.NET writes this exact key.
        /// </summary>
        [JsonProperty("RequestID")]
        public string RequestID { get; set; }
        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("ClaimID")]
        public string ClaimID { get; set; }
        [JsonProperty("ProductOrder")]
        public ProductOrder ProductOrder { get; set; }
        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }

    }

    public class ProductOrder
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }
    }
}

/*
 * Holds a bill payment response mapped by Json.NET: an OrderResult per paid product, a receipt
 * string and untyped metadata.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class BillPayResult
    {
        [JsonProperty("PaymentResults")]
        public List<OrderResult> PaymentResults { get; set; }

        [JsonProperty("Receipt")]
        public string Receipt { get; set; }

        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }
    }


}

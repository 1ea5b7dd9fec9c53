/*
 * Per-product result of a bill payment, as listed in BillPayResult. Its compensation details are a
 * list of TransactionCompensation entries, whereas PaymentOrderResult and PinsResult read the same
 * JSON key as one object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class OrderResult
    {
        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }

        [JsonProperty("CarrierConfirmationID")]
        public string CarrierConfirmationID { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }

        [JsonProperty("TransactionCompensationDetails")]
        public List<TransactionCompensation> TransactionCompensationDetails { get; set; }
    }

    public class TransactionCompensation
    {
        [JsonProperty("DealerCompensation")]
        public decimal DealerCompensation { get; set; }

        [JsonProperty("DealerDebit")]
        public decimal DealerDebit { get; set; }
    }
}

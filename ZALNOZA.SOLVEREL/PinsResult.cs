/*
 * Result of a PIN purchase holding the PIN, its serial number, receipt and ConfirmationID, plus
 * one TransactionCompensationDetails object.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class PinsResult
    {
        [JsonProperty("Pin")]
        public string Pin { get; set; }

        [JsonProperty("SerialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("Receipt")]
        public string Receipt { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }

        [JsonProperty("TransactionCompensationDetails")]
        public TransactionCompensationDetails TransactionCompensationDetails { get; set; }
    }

    /// <summary>
    /// Single-object compensation shape, shared with PaymentOrderResult; a missing field
    /// deserializes as 0 because both values are non-nullable decimals.
    /// </summary>
    public class TransactionCompensationDetails
    {
        [JsonProperty("DealerCompensation")]
        public decimal DealerCompensation { get; set; }

        [JsonProperty("DealerDebit")]
        public decimal DealerDebit { get; set; }

    }
}

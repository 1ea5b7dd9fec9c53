/*
 * Two cancellation request bodies that share a Reason field: one identifies the transaction by
 * RequestId, the other by ConfirmationID.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class CancelByRequestIdModel
    {
        [JsonProperty("Reason")]
        public string Reason { get; set; }

        [JsonProperty("RequestId")]
        public string RequestId { get; set; }
    }
    public class CancelByConfirmationIdModel
    {
        [JsonProperty("Reason")]
        public string Reason { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }
    }
}

/*
 * Response to a cancellation, pairing the cancelled Order with its ConfirmationID.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class CancelledResult
    {
        [JsonProperty("CancelledOrder")]
        public Order CancelledOrder { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }

    }
}

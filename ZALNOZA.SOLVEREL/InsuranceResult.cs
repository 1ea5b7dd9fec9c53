/*
 * Insurance payment response carrying the receipt text, a contact message for the customer and the
 * ConfirmationID.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class InsuranceResult
    {
        [JsonProperty("ReceiptText")]
        public string ReceiptText { get; set; }

        [JsonProperty("ContactInfoMessage")]
        public string ContactInfoMessage { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }
    }


}

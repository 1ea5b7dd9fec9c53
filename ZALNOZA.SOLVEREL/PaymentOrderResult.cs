/*
 * Per-product payment result whose single TransactionCompensationDetails object is exposed through
 * DealerCompensation and DealerDebit shortcuts that fall back to zero.
 */
using Newtonsoft.Json;


namespace ZALNOZA.SOLVEREL
{
    public class PaymentOrderResult
    {
        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }

        [JsonProperty("CarrierConfirmationID")]
        public string CarrierConfirmationID { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }

        [JsonProperty("TransactionCompensationDetails")]
        public TransactionCompensationDetails TransactionCompensationDetails { get; set; }

        /// <summary>
        /// Returns 0 when the details object is absent, so callers never dereference null; with
        /// details holding DealerCompensation 1.25 it returns 1.25.
        /// </summary>
        public decimal DealerCompensation
        {
            get
            {
                if (TransactionCompensationDetails != null)
                {
                    return TransactionCompensationDetails.DealerCompensation;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same fallback as DealerCompensation, reading DealerDebit instead.
        /// </summary>
        public decimal DealerDebit
        {
            get
            {
                if (TransactionCompensationDetails != null)
                {
                    return TransactionCompensationDetails.DealerDebit;
                }
                return 0;
            }
        }
    }

    

}

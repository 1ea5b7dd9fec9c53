/*
 * Outcome of an ILD payment deserialized from JSON: account number, registered and access numbers,
 * per-product results, receipt and metadata. PaymentResultsAsCSV and MetadataAsCSV turn the nested
 * parts into text through the Extensions helpers, returning an empty string when the source is
 * null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class ILDResult
    {
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }
        /// <summary>
        /// RegisteredNumbers and AccessNumbers are plain strings, not lists, so they hold whatever
        /// single text the JSON carries.
        /// </summary>
        [JsonProperty("RegisteredNumbers")]
        public string RegisteredNumbers { get; set; }

        [JsonProperty("AccessNumbers")]
        public string AccessNumbers { get; set; }

        [JsonProperty("PaymentResults")]
        public List<ILDOrderResult> PaymentResults { get; set; }

        [JsonProperty("Receipt")]
        public string Receipt { get; set; }

        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }

        public string PaymentResultsAsCSV
        {
            get
            {
                //format payment results as csv
                if (PaymentResults == null)
                {
                    return "";
                }
                else
                {
                    return Extensions.ListToCSV(PaymentResults);
                }
            }
        }
        public string MetadataAsCSV
        {
            get
            {
                if (Metadata == null)
                {
                    return "";
                }
                return Extensions.MetadataToCSV(Metadata, false);
            }
        }
    }

    /// <summary>
    /// Per-product ILD confirmation; unlike OrderResult it has no compensation details.
    /// </summary>
    public class ILDOrderResult
    {
        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }

        [JsonProperty("CarrierConfirmationID")]
        public string CarrierConfirmationID { get; set; }

        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }
    }
}

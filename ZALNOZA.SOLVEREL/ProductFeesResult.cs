/*
 * Holds a list of CustomFee entries and exposes them as text through Extensions.ListToCSV.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace ZALNOZA.SOLVEREL
{
    public class ProductFeesResult
    {
        [JsonProperty("CustomFeeCollection")]
        public List<CustomFee> CustomFeeCollection { get; set; }

        /// <summary>
        /// Empty string when the collection is absent, so the helper is never called with null.
        /// </summary>
        public string CustomFeeCollectionAsCsv
        {
            get
            {
                //converst custom fee collection to csv
                if (CustomFeeCollection == null)
                {
                    return "";
                }
                return Extensions.ListToCSV(CustomFeeCollection);
            }
        }
    }
}

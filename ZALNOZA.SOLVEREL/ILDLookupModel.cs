/*
 * Result of an ILD account lookup read from JSON. Products and metadata are flattened to text
 * through the Extensions helpers, each CSV property yielding an empty string when its source is
 * null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class ILDLookupModel
    {
        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; }
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Held as a string here, unlike the decimal balance in Customer, so no numeric parsing
        /// happens on read.
        /// </summary>
        [JsonProperty("CurrentBalance")]
        public string CurrentBalance { get; set; }
        [JsonProperty("IsEligibleForPromo")]
        public bool IsEligibleForPromo { get; set; }
        [JsonProperty("Products")]
        public List<ProductModel> Products { get; set; }
        /// <summary>
        /// The C# name is MetaData but the JSON key is Metadata; renaming the property leaves the
        /// wire format unchanged, changing the attribute does not.
        /// </summary>
        [JsonProperty("Metadata")]
        public Object MetaData { get; set; }

        public string ProductsAsCSV { get
            {
                //format products as cSV
                if (Products == null)
                {
                    return "";
                }
                return Extensions.ListToCSV(Products);
            } }
        public string MetadataAsCSV
        {
            get
            {
                if (MetaData == null)
                {
                    return "";
                }
                return Extensions.MetadataToCSV(MetaData, false);
            }
        }
        public int Count { get; set; }
    }

    
}

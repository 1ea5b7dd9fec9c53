/*
 * Customer account snapshot deserialized from JSON, with balances, dates, offered products and
 * untyped metadata. ProductsAsCSV and MetadataAsCSV flatten the two nested parts through the
 * shared Extensions helpers, each returning an empty string when its source is null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class Customer
    {
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }

        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; }

        /// <summary>
        /// Decimal and DateTime fields are not nullable, so a value missing from the JSON leaves 0
        /// or DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("CurrentBalance")]
        public decimal CurrentBalance { get; set; }

        [JsonProperty("PastDueBalance")]
        public decimal PastDueBalance { get; set; }

        [JsonProperty("DueDate")]
        public DateTime DueDate { get; set; }

        [JsonProperty("LastPaymentDate")]
        public DateTime LastPaymentDate { get; set; }

        [JsonProperty("PastPaymentAmount")]
        public decimal PastPaymentAmount { get; set; }

        [JsonProperty("Products")]
        public List<ProductModel> Products { get; set; }

        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }



        public string ProductsAsCSV
        {
            get
            {
                //format products
                if (Products == null)
                {
                    return "";
                }
                return Extensions.ListToCSV(Products);
            }
        }

        /// <summary>
        /// The null check comes first so the helper is only called with a real object.
        /// </summary>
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
}

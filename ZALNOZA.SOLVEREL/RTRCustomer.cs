/*
 * Customer record for RTR lookups: a phone number, the RTR products offered with their country
 * details, and untyped metadata. ProductsAsCSV and MetadataAsCSV flatten the two nested parts
 * through the Extensions helpers, each returning an empty string when its source is null; as
 * public getters without setters, Json.NET writes them when serializing but ignores them when
 * reading.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class RTRCustomer
    {

        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("Products")]
        public List<RTRProductModel> Products { get; set; }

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
        public string MetadataAsCSV
        {
            get
            {
                //format metadata
                if (Metadata == null)
                {
                    return "";
                }
                return Extensions.MetadataToCSV(Metadata, false);
            }
        }
    }
    /// <summary>
    /// Repeats the ProductModel fields and adds the target country, a dynamic-fee flag and a
    /// comment; it is a separate class, not a subclass.
    /// </summary>
    public class RTRProductModel
    {
        [JsonProperty("Country")]
        public RTRCountry Country { get; set; }

        /// <summary>
        /// A flag only; Fee still holds the value read from JSON.
        /// </summary>
        [JsonProperty("IsFeeDynamic")]
        public bool IsFeeDynamic { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }

        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("ProductCode")]
        public string ProductCode { get; set; }

        [JsonProperty("ProductName")]
        public string ProductName { get; set; }

        [JsonProperty("CarrierProductSku")]
        public string CarrierProductSku { get; set; }

        [JsonProperty("Fee")]
        public decimal Fee { get; set; }

        [JsonProperty("MaxValue")]
        public decimal MaxValue { get; set; }

        [JsonProperty("MinValue")]
        public decimal MinValue { get; set; }

        [JsonProperty("IsCancellable")]
        public bool IsCancellable { get; set; }
    }

    /// <summary>
    /// Country details nested in each RTR product: dial code, country code and display name, all
    /// strings.
    /// </summary>
    public class RTRCountry
    {
        [JsonProperty("DialCode")]
        public string DialCode { get; set; }
        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
        [JsonProperty("Name")]
        public string Name { get; set; }
    }
}

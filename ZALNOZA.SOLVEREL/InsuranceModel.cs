/*
 * Plain data classes that Json.NET maps to and from JSON: an insurance record holds a customer and
 * a product, and the customer carries name and shipping fields plus lists of fees and replacement
 * equipment. The classes hold no logic. Each JsonProperty name matches its property name, so
 * renaming a C# property leaves its JSON key unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class InsuranceModel
    {
        [JsonProperty("Customer")]
        public InsuranceCustomer Customer { get; set; }

        [JsonProperty("Product")]
        public ProductModel Product { get; set; }

    }

    public class InsuranceCustomer
    {
        [JsonProperty("CustomerFirstName")]
        public string CustomerFirstName { get; set; }

        [JsonProperty("CustomerLastName")]
        public string CustomerLastName { get; set; }

        [JsonProperty("CustomerBusinessName")]
        public string CustomerBusinessName { get; set; }

        [JsonProperty("ShippingAddressFirstName")]
        public string ShippingAddressFirstName { get; set; }

        [JsonProperty("ShippingAddressLastName")]
        public string ShippingAddressLastName { get; set; }

        [JsonProperty("ShippingAddress1")]
        public string ShippingAddress1 { get; set; }

        [JsonProperty("ShippingAddress2")]
        public string ShippingAddress2 { get; set; }

        [JsonProperty("ShippingPostCode")]
        public string ShippingPostCode { get; set; }

        [JsonProperty("ShippingCountry")]
        public string ShippingCountry { get; set; }

        [JsonProperty("ShippingRegion")]
        public string ShippingRegion { get; set; }

        /// <summary>
        /// Stays null rather than empty when the JSON has no Fees key, so code that loops over it
        /// must check first.
        /// </summary>
        [JsonProperty("Fees")]
        public List<Fees> Fees { get; set; }

        [JsonProperty("Equipment")]
        public List<ReplacementEquipment> Equipment { get; set; }
    }

    public class Fees
    {
        [JsonProperty("Amount")]
        public decimal Amount { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Kept as a raw integer, so any number in the JSON is accepted as is, and a missing key
        /// gives 0.
        /// </summary>
        [JsonProperty("Type")]
        public int Type { get; set; }
    }

    public class ReplacementEquipment
    {
        [JsonProperty("Color")]
        public string Color { get; set; }

        /// <summary>
        /// A missing key deserializes to false, which cannot be told apart from an explicit false.
        /// </summary>
        [JsonProperty("InStock")]
        public bool InStock { get; set; }

        [JsonProperty("ItemType")]
        public string ItemType { get; set; }

        [JsonProperty("Manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("Model")]
        public string Model { get; set; }
    }
}

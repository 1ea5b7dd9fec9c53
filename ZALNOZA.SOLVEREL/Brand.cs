/*
 * Describes a brand read from JSON, including its list of constraints, and offers
 * ConstraintsAsCSV, which flattens that list to text through Extensions.ListToCSV.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class Brand 
    {
        [JsonProperty("BrandName")]
        public string BrandName { get; set; }
        [JsonProperty("CountryCode")]
        public string CountryCode { get; set; }
        [JsonProperty("ServiceName")]
        public string ServiceName { get; set; }
        [JsonProperty("PaymentType")]
        public string PaymentType { get; set; }
        [JsonProperty("TemplateUrl")]
        public string TemplateUrl { get; set; }
        [JsonProperty("Constraints")]
        public List<Constraint> Constraints { get; set; }

        /// <summary>
        /// Returns an empty string instead of calling the helper when Constraints was absent from
        /// the JSON; having no setter, it is written by Json.NET when serializing but never read
        /// back.
        /// </summary>
        public string ConstraintsAsCSV
        {
            get
            {
                //convert costraints to csv
                if (Constraints == null)
                {
                    return "";
                }
                return Extensions.ListToCSV(Constraints);
            }
        }
    }
}

/*
 * Request body identifying an ILD account by account number, phone number and brand name, plus
 * untyped metadata.
 */
using System;
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class ILDAccountModel
    {
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }
        [JsonProperty("PhoneNumber")]
        public string PhoneNumber { get; set; }
        [JsonProperty("Brand")]
        public string Brand { get; set; }
        [JsonProperty("Metadata")]
        public Object Metadata { get; set; }
    }
}

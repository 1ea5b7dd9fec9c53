/*
 * One string key/value pair that Newtonsoft.Json reads and writes as Key and Value.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class Constraint
    {
        [JsonProperty("Key")]
        public string Key { get; set; }
        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}

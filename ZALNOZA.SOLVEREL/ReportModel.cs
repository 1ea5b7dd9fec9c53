/*
 * One report row: date, brand, product name, total amount, username and ConfirmationID; Date stays
 * a string, so no date parsing occurs on read.
 */
using Newtonsoft.Json;

namespace ZALNOZA.SOLVEREL
{
    public class ReportModel
    {
        [JsonProperty("Date")]
        public string Date { get; set; }
        [JsonProperty("Brand")]
        public string Brand { get; set; }
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }
        [JsonProperty("TotalAmount")]
        public decimal TotalAmount { get; set; }
        [JsonProperty("Username")]
        public string Username { get; set; }
        [JsonProperty("ConfirmationID")]
        public string ConfirmationID { get; set; }

    }
}

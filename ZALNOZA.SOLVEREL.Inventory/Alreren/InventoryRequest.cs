/*
 * Plain data holders. CustomerInfo keeps name, account, phone, balance and payment details as
 * unparsed strings. InventoryRequest carries a carrier code, several serial numbers, a SKU and
 * integer destination entity and type ids as public fields.
 */
using ZALNOZA.SOLVEREL.Inventory.Web;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace ZALNOZA.SOLVEREL.Inventory.Alreren
{
    public class CustomerInfo
    {
        public string CustomerName { get; set; }
        public string AccountNumber { get; set; }
        public string PhoneNumber { get; set; }
        public string PastDueBalance { get; set; }
        public string CurrentBalance { get; set; }
        public string DueDate { get; set; }
        public string LastPaymentDate { get; set; }
        public string LastPaymentMade { get; set; }
    }

    public class InventoryRequest
    {
        public string CarrierCode;
        public string[] SerialNumbers;
        public string Sku;
        public Int32 DestinationEntityId;
        public Int32 DestinationTypeId;
    }
}

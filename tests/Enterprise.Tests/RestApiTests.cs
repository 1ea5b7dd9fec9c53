/*
 * Exercises RestApi against RestApiStandIn, which starts once per process. Each test gets a new
 * RestApi with the same key, token and base URL, but the server keeps its data, so one test's
 * payments, fee changes and cancellations remain for the later ones. Calls return counts, objects
 * or booleans. After a failure the client keeps StatusCode and StatusDescription, which several
 * tests read right after a failing call. List calls such as GetAllBrands load results into the
 * client, and accessors like GetBrand or GetReport then read from that loaded list by index. The
 * last test covers the CSV extension methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StandIns;
using Xunit;
using ZALNOZA.SOLVEREL;

namespace Enterprise.Tests
{
    /// <summary>ZALNOZA.SOLVEREL through RestApi against the REST API stand-in, started once in-process.</summary>
    public class RestApiTests
    {
        /// <summary>
        /// xUnit creates a new RestApiTests for each test, and Lazy lets all of them reuse one
        /// server.
        /// </summary>
        private static readonly Lazy<RestApiStandIn> StandIn = new Lazy<RestApiStandIn>(RestApiStandIn.Start);
        private readonly RestApi _api;

        public RestApiTests()
        {
            _ = StandIn.Value;
            // Every request goes to RestApiStandIn.BaseUrl with the server's own key and token.
            _api = new RestApi(RestApiStandIn.ApiKey, RestApiStandIn.ApiToken) { BaseUrl = RestApiStandIn.BaseUrl };
        }

        [Fact]
        public void BrandsWithConstraintsAndByName()
        {
            // GetAllBrands returns the count and keeps the list; indices 0 to 5 are valid, and 6,
            // one past the end, gives null.
            Assert.Equal(6, _api.GetAllBrands());
            // ConstraintsAsCSV has a Key,Value header, quotes both fields and ends every row with
            // a newline.
            Assert.Equal("Key,Value" + Environment.NewLine + "\"AccountLength\",\"10\"" + Environment.NewLine, _api.GetBrand(0).ConstraintsAsCSV);
            Assert.Null(_api.GetBrand(6));
            // The name search is partial and ignores case, so "city" matches two brands, which
            // GetBrandByName then reads by index.
            Assert.Equal(2, _api.GetBrandsByBrandName("city"));
            Assert.Equal("CityWater", _api.GetBrandByName(1).BrandName);
            Assert.Equal("United States", _api.GetBrandByName(1).CountryName);
        }

        [Fact]
        public void BillPayLookupAndPaymentLowersTheBalance()
        {
            var before = _api.GetBillPay("CityPower", "account", "3055550101");
            Assert.Equal("1000000001", before.AccountNumber);
            Assert.Contains("CP-BILL", before.ProductsAsCSV);
            Assert.Contains("LookupType|account", before.MetadataAsCSV);

            // After paying 50, the same account is looked up again by its AccountNumber, and its
            // balance must be exactly 50 lower.
            var result = _api.BillPayment("CP-BILL", before.CustomerName, before.PhoneNumber, before.AccountNumber, 50m);
            Assert.StartsWith("CNF", result.PaymentResults[0].ConfirmationID);
            Assert.Equal(1m, result.PaymentResults[0].TransactionCompensationDetails[0].DealerCompensation);
            Assert.Equal(before.CurrentBalance - 50m, _api.GetBillPay("CityPower", "account", "1000000001").CurrentBalance);
        }

        [Fact]
        public void ILDProductsPhoneNumbersCustomerAndPayment()
        {
            var lookup = _api.GetListOfProducts("TalkHome", "TH100");
            Assert.Equal(1, lookup.Count);
            Assert.Equal("TH-ILD", _api.GetProduct(0).ProductCode);

            Assert.True(_api.ILDAddPhoneNumber("TalkHome", "TH100", "3055550199"));
            // Adding the same number again returns false and leaves "UnprocessableEntity" in
            // StatusCode.
            Assert.False(_api.ILDAddPhoneNumber("TalkHome", "TH100", "3055550199"));
            Assert.Equal("UnprocessableEntity", _api.StatusCode);
            Assert.True(_api.ILDRemovePhoneNumber("TalkHome", "TH100", "3055550199"));
            Assert.True(_api.ILDUpdateCustomerAccount("TalkHome", "TH100", "Ana", "Ruiz Vega"));
            // CustomerName joins first and last name with one space, and a multi-word last name
            // stays whole.
            Assert.Equal("Ana Ruiz Vega", _api.GetListOfProducts("TalkHome", "TH100").CustomerName);

            var paid = _api.ILDPayment("TH-ILD", "TH100", "3055550101", 10m);
            Assert.Equal("3055550101", paid.RegisteredNumbers);
            Assert.Contains("TH-ILD", paid.PaymentResultsAsCSV);
        }

        [Fact]
        public void InsuranceClaimPaidOnceForItsPremium()
        {
            var claim = _api.GetInsurance("SafeCover", "CL-77", "3055550102");
            Assert.Equal("Luis", claim.Customer.CustomerFirstName);
            Assert.Equal("Acme", claim.Customer.Equipment[0].Manufacturer);
            Assert.Equal(149m, claim.Product.Amount);

            // The premium is 149: 100 gets no ConfirmationID, the exact premium is paid, and a
            // second payment of 149 is refused as already paid.
            Assert.Null(_api.InsurancePayment(claim.Product.ProductCode, "Luis Gomez", "3055550102", "CL-77", 100m).ConfirmationID);
            Assert.StartsWith("CNF", _api.InsurancePayment(claim.Product.ProductCode, "Luis Gomez", "3055550102", "CL-77", 149m).ConfirmationID);
            Assert.Null(_api.InsurancePayment(claim.Product.ProductCode, "Luis Gomez", "3055550102", "CL-77", 149m).ConfirmationID);
            Assert.Contains("already paid", _api.StatusDescription);
        }

        [Fact]
        public void PinsListAndPayment()
        {
            // Once empty entries are dropped, the CSV text has a header plus two rows.
            var lines = _api.GetPins("PlayCard").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Amount,ProductCode,", lines[0]);

            var pin = _api.PinPayment("PC-25", 25m);
            // The pin comes in groups of four, three and three digits.
            Assert.Matches(@"^\d{4}-\d{3}-\d{3}$", pin.Pin);
            Assert.Equal(0.5m, pin.TransactionCompensationDetails.DealerCompensation);
        }

        [Fact]
        public void ReportsListTheKeptTransactions()
        {
            var paid = _api.UtilityPayment("CW-BILL", "3055550103", "W-500", 12m);
            var confirmation = paid.PaymentResults[0].ConfirmationID;

            // The count is at least one because of the payment just made, whatever earlier tests
            // have added.
            Assert.True(_api.GetReports("CityWater", "W-500") >= 1);
            Assert.Equal(RestApiStandIn.Username, _api.GetReport(0).Username);
            Assert.Contains(confirmation, _api.GetBranchTransactionReport("", ""));
            // The row carries amount 12, fee 0.99 and total 12.99, so the fee is added on top of
            // the amount.
            Assert.Contains("\"W-500\",\"CW-BILL\",\"CityWater Bill\",12,0.99,12.99", _api.GetBranchTransactionReport("", ""));
            // Empty dates mean no limit, while an old two-day range leaves out the new
            // transaction.
            Assert.DoesNotContain(confirmation, _api.GetBranchTransactionReport("2020-01-01", "2020-01-02"));
        }

        [Fact]
        public void ProductFeesUpdateChangesTheFeeCharged()
        {
            Assert.Contains("\"CP-BILL\"", _api.GetProductFees().CustomFeeCollectionAsCsv);
            // The new fee stays on the shared server, so later CP-BILL payments in any test are
            // charged 3.
            Assert.True(_api.UpdateProductFees("CP-BILL", 1, 3m, 1m, 5m, "CityPower Bill"));
            // GetFee reads the list loaded by GetProductFees, so the list has to be reloaded after
            // the update.
            _api.GetProductFees();
            Assert.Equal(3m, _api.GetFee(0).FeeValue);
            Assert.Contains("fee 3.00", _api.BillPayment("CP-BILL", "Ana", "", "1000000001", 10m).Receipt);
            Assert.False(_api.UpdateProductFees("NOPE", 9, 1m, 1m, 2m, ""));
        }

        [Fact]
        public void TopupProductsDynamicFeeAndPayment()
        {
            var customer = _api.GetTopupProducts("Telcel", "MX", "5215550100");
            Assert.Equal("Mexico", customer.Products[0].Country.Name);
            Assert.True(customer.Products[0].IsFeeDynamic);
            // The fee is asked for with the same product and amount that the payment below uses.
            Assert.Equal(1.6m, _api.GetDynamicFee("TC-MX", 20m).TopupFee.Fee);

            var result = _api.TopupPayment("TC-MX", "5215550100", 20m);
            Assert.StartsWith("CNF", result.ConfirmationID);
            Assert.Contains("PhoneNumber|5215550100", result.MetadataAsCSV);
            Assert.Equal(0.4m, result.PaymentResults[0].DealerCompensation);
        }

        [Fact]
        public void CancelsByRequestAndConfirmationIdOnce()
        {
            var topup = _api.TopupPayment("TC-MX", "5215550100", 10m);
            // Metadata comes back as a dictionary; its RequestId lets CancelByRequestId find the
            // topup, and the call returns the cancelled ConfirmationID.
            var requestId = (string)((Dictionary<string, object>)topup.Metadata)["RequestId"];
            Assert.Equal(topup.ConfirmationID, _api.CancelByRequestId(requestId, "wrong number"));
            // A second cancel returns null, and the reason is left in StatusDescription.
            Assert.Null(_api.CancelByRequestId(requestId, "again"));
            Assert.Contains("already cancelled", _api.StatusDescription);

            var pin = _api.PinPayment("PC-10", 10m);
            Assert.Equal(pin.ConfirmationID, _api.CancelByConfirmationId(pin.ConfirmationID, "changed mind"));
            // An unknown confirmation ID also returns null, with StatusCode "UnprocessableEntity".
            Assert.Null(_api.CancelByConfirmationId("CNF0", "unknown"));
            Assert.Equal("UnprocessableEntity", _api.StatusCode);
        }

        [Fact]
        public void UtilityLookupPaymentAndCustomers()
        {
            Assert.Equal("Maria Diaz", _api.GetUtility("CityWater", "W-500").CustomerName);
            Assert.Contains("\"CW-BILL\",\"C-CNF", _api.UtilityPayment("CW-BILL", "3055550103", "W-500", 5m).PaymentResultsAsCSV);

            // A random six-character suffix gives a new account on each run, because the server
            // keeps customers, so only the second create fails.
            var account = "W-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.True(_api.UtilityCreateCustomer("CityWater", account, "Jo", "Lee", "3055550177", "33102"));
            Assert.False(_api.UtilityCreateCustomer("CityWater", account, "Jo", "Lee", "3055550177", "33102"));
            Assert.True(_api.UtilityUpdateCustomer("CityWater", account, "Joanna", "Lee", "3055550177", "33102"));
            // GetUtility finds the updated customer by phone as well as by account.
            Assert.Equal("Joanna Lee", _api.GetUtility("CityWater", "3055550177").CustomerName);
            Assert.False(_api.UtilityUpdateCustomer("CityWater", "W-NONE", "A", "B", "1", "2"));
        }

        [Fact]
        public void StatusFrom400And422BodiesAndTheResponseLog()
        {
            // A temporary log file with LogResponse on collects the bodies of failed responses.
            var log = Path.GetTempFileName();
            _api.LogFile = log;
            _api.LogResponse = true;

            _api.BillPayment("NOPE", "Ana", "", "1000000001", 10m);
            Assert.Equal("BadRequest", _api.StatusCode);
            // For a 400 the description is the body's Message, then " : " and the reason phrase.
            Assert.Equal("Unknown product NOPE : Bad Request", _api.StatusDescription);

            _api.PinPayment("PC-10", 11m);
            // For a 422 the description holds the code, the category in brackets and the message,
            // then a newline and the reason phrase; 11 is outside PC-10's fixed 10.00 range.
            Assert.Equal("1001 (Validation) - Amount 11.00 is outside 10.00-10.00 for PC-10" + Environment.NewLine + "Unprocessable Entity", _api.StatusDescription);
            Assert.Contains("{\"Message\":\"Unknown product NOPE\"}", File.ReadAllText(log));

            // Wrong credentials make GetAllBrands return 0 instead of throwing.
            Assert.Equal(0, new RestApi("wrong", "key") { BaseUrl = RestApiStandIn.BaseUrl }.GetAllBrands());
            File.Delete(log);
        }

        /// <summary>
        /// Row covers the CSV cases: a string with a quote, an int, a decimal, a null DateTime?, a
        /// bool, and a List that gets no column.
        /// </summary>
        public class Row
        {
            public string Name { get; set; } = "a\"b";
            public int Count { get; set; } = 3;
            public decimal Price { get; set; } = 1.5m;
            public DateTime? When { get; set; }
            public bool Ok { get; set; } = true;
            public List<int> Skipped { get; set; } = new List<int>();
        }

        [Fact]
        public void CsvRulesOfExtensions()
        {
            // Strings are quoted with inner quotes doubled, while numbers and bools stay bare and
            // null is empty; a single row has no trailing newline.
            Assert.Equal("Name,Count,Price,When,Ok" + Environment.NewLine + "\"a\"\"b\",3,1.5,,True", new Row().ToCSV());
            Assert.Equal("\"a\"\"b\",3,1.5,,True", new Row().ToCSV(noHeader: true));
            Assert.Equal("", ((object)null).ToCSV());
            // A null object gives an empty string, but an object with no properties throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new object().ToCSV());

            var list = new List<Row> { new Row(), new Row { Name = "c", Count = 4 } };
            // ListToCSV writes one header and ends every row, the last included, with a newline;
            // on a non-list it returns an empty string.
            Assert.Equal("Name,Count,Price,When,Ok" + Environment.NewLine + "\"a\"\"b\",3,1.5,,True" + Environment.NewLine + "\"c\",4,1.5,,True" + Environment.NewLine, list.ListToCSV());
            Assert.Equal("", new Row().ListToCSV());

            // MetadataToCSV writes key|value lines only for Dictionary<string, object>, and a
            // string-valued dictionary gives an empty string.
            Assert.Equal("k|v" + Environment.NewLine + "n|2" + Environment.NewLine, new Dictionary<string, object> { ["k"] = "v", ["n"] = 2 }.MetadataToCSV());
            Assert.Equal("", new Dictionary<string, string> { ["k"] = "v" }.MetadataToCSV());
        }
    }
}

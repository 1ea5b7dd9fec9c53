// Stand-in for the provider's REST API that ZALNOZA.SOLVEREL's RestApi calls, at
// http://127.0.0.1:5080/POS (RestApi.BaseUrl points the client here). The real API can't be had:
// this small replacement serves only the routes RestApi calls, from in-memory state seeded at start
// (brands, products, accounts, a claim, customers, custom fees), and computes every answer from that
// state and the request. Requests must carry the stand-in's ApiKey and ApiToken, else 401.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class RestApiStandIn : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1:5080/POS";
        public const string ApiKey = "standin-key";
        public const string ApiToken = "standin-token";
        public const string Username = "branch-clerk";

        private class ApiError : Exception
        {
            public ApiError(int status, object body) { Status = status; Body = body; }
            public int Status { get; }
            public object Body { get; }
        }

        private class Product
        {
            public string Code, Name, Brand, Service, Sku, Country;
            public decimal Min, Max, Fee, FeePercent;
            public bool Cancellable;
        }

        private class Account
        {
            public string Brand, Number, FirstName, LastName, Zip;
            public List<string> Phones = new List<string>();
            public decimal Balance, PastDue, LastPaymentAmount;
            public DateTime DueDate, LastPaymentDate;
            public string Name => $"{FirstName} {LastName}";
        }

        private class Transaction
        {
            public string RequestId, ConfirmationId, Brand, ProductCode, ProductName, Account;
            public decimal Amount, Fee;
            public DateTime Time;
            public bool Cancellable, Cancelled;
        }

        private static readonly Dictionary<string, string> Countries = new Dictionary<string, string> { ["US"] = "United States", ["MX"] = "Mexico" };
        private readonly List<JObject> _brands = new List<JObject>();
        private readonly List<Product> _products = new List<Product>();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<JObject> _claims = new List<JObject>();
        private readonly List<JObject> _fees = new List<JObject>();
        private readonly List<Transaction> _transactions = new List<Transaction>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Tuple<string, string, Func<string[], JToken, HttpListenerRequest, object>>> _routes;
        private int _sequence = 1000;

        public static RestApiStandIn Start() => new RestApiStandIn();

        private RestApiStandIn()
        {
            Seed();
            _routes = new List<Tuple<string, string, Func<string[], JToken, HttpListenerRequest, object>>>();
            Route("GET", "BillPay/*/*/*", (s, b, r) => BillPayLookup(s[1], s[2], s[3]));
            Route("POST", "BillPay/Payment", (s, b, r) => BillPayment(b));
            Route("GET", "Brand/GetAllBrands", (s, b, r) => _brands);
            Route("GET", "Brand/GetBrandsByBrandName/*", (s, b, r) => BrandsByName(s[2]));
            Route("POST", "ILD/Payment", (s, b, r) => ILDPayment(b));
            Route("POST", "ILD/AddPhoneNumber", (s, b, r) => ILDPhone(b, true));
            Route("POST", "ILD/RemovePhoneNumber", (s, b, r) => ILDPhone(b, false));
            Route("POST", "ILD/UpdateCustomerAccount", (s, b, r) => ILDUpdate(b));
            Route("GET", "ILD/*/*", (s, b, r) => ILDLookup(s[1], s[2]));
            Route("GET", "Insurance/*/*/*", (s, b, r) => InsuranceLookup(s[1], s[2], s[3]));
            Route("POST", "Insurance/Payment", (s, b, r) => InsurancePayment(b));
            Route("POST", "Pins/Payment", (s, b, r) => PinPayment(b));
            Route("GET", "Pins/*", (s, b, r) => Products(s[1], "Pins"));
            Route("GET", "Reports/GetBranchTransactionReport", (s, b, r) => BranchReport(r.QueryString["fromDate"], r.QueryString["toDate"]));
            Route("GET", "Reports/*/*", (s, b, r) => Reports(s[1], s[2]));
            Route("GET", "Settings/ProductFees", (s, b, r) => new { CustomFeeCollection = _fees.OrderBy(f => (string)f["ProductName"]) });
            Route("POST", "Settings/UpdateProductFees", (s, b, r) => UpdateFees(b));
            Route("GET", "Topups/GetDynamicFee/*/*", (s, b, r) => DynamicFee(s[2], s[3]));
            Route("GET", "Topups/*/*/*", (s, b, r) => TopupLookup(s[1], s[2], s[3]));
            Route("POST", "Topups/Payment", (s, b, r) => TopupPayment(b));
            Route("POST", "Transaction/CancelByRequestId", (s, b, r) => Cancel(t => t.RequestId, (string)b["RequestId"]));
            Route("POST", "Transaction/CancelByConfirmationId", (s, b, r) => Cancel(t => t.ConfirmationId, (string)b["ConfirmationID"]));
            Route("POST", "Utility/Payment", (s, b, r) => UtilityPayment(b));
            Route("POST", "Utility/CreateCustomer", (s, b, r) => UtilityCustomer(b, true));
            Route("POST", "Utility/UpdateCustomer", (s, b, r) => UtilityCustomer(b, false));
            Route("GET", "Utility/*/*", (s, b, r) => UtilityLookup(s[1], s[2]));

            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();

        private void Seed()
        {
            AddBrand("CityPower", "US", "Electricity", "BillPay", "AccountLength", "10");
            AddBrand("TalkHome", "US", "International Long Distance", "ILD", "MaxPhoneNumbers", "3");
            AddBrand("SafeCover", "US", "Device Insurance", "Insurance", "ClaimPrefix", "CL-");
            AddBrand("PlayCard", "US", "Gaming PINs", "Pins", "Denominations", "10,25");
            AddBrand("Telcel", "MX", "Mobile Top-up", "Topups", "PhoneLength", "10");
            AddBrand("CityWater", "US", "Water", "Utility", "AccountPrefix", "W-");
            _products.Add(new Product { Code = "CP-BILL", Name = "CityPower Bill", Brand = "CityPower", Service = "BillPay", Min = 5, Max = 500, Fee = 1.50m, Cancellable = true });
            _products.Add(new Product { Code = "TH-ILD", Name = "TalkHome Minutes", Brand = "TalkHome", Service = "ILD", Min = 5, Max = 50 });
            _products.Add(new Product { Code = "SC-PREM", Name = "SafeCover Premium", Brand = "SafeCover", Service = "Insurance", Min = 1, Max = 300, Fee = 2 });
            _products.Add(new Product { Code = "PC-10", Name = "PlayCard $10", Brand = "PlayCard", Service = "Pins", Min = 10, Max = 10, Cancellable = true });
            _products.Add(new Product { Code = "PC-25", Name = "PlayCard $25", Brand = "PlayCard", Service = "Pins", Min = 25, Max = 25, Cancellable = true });
            _products.Add(new Product { Code = "TC-MX", Name = "Telcel Mexico", Brand = "Telcel", Service = "Topups", Country = "MX", Min = 5, Max = 100, Fee = 1, FeePercent = 3, Cancellable = true });
            _products.Add(new Product { Code = "CW-BILL", Name = "CityWater Bill", Brand = "CityWater", Service = "Utility", Min = 1, Max = 1000, Fee = 0.99m });
            foreach (var p in _products) { p.Sku = "SKU-" + p.Code; }
            _accounts.Add(new Account { Brand = "CityPower", Number = "1000000001", FirstName = "Ana", LastName = "Ruiz", Phones = { "3055550101" },
                Balance = 120.50m, PastDue = 20, DueDate = DateTime.Today.AddDays(10), LastPaymentDate = DateTime.Today.AddDays(-20), LastPaymentAmount = 80 });
            _accounts.Add(new Account { Brand = "TalkHome", Number = "TH100", FirstName = "Ana", LastName = "Ruiz", Phones = { "3055550101" }, Balance = 4.25m });
            _accounts.Add(new Account { Brand = "CityWater", Number = "W-500", FirstName = "Maria", LastName = "Diaz", Phones = { "3055550103" }, Zip = "33101", Balance = 42.10m });
            _claims.Add(JObject.FromObject(new { Brand = "SafeCover", ClaimID = "CL-77", PhoneNumber = "3055550102", Premium = 149.00m, Paid = false,
                Customer = new { CustomerFirstName = "Luis", CustomerLastName = "Gomez", ShippingAddress1 = "1 Main St", ShippingPostCode = "33101", ShippingCountry = "US",
                    Fees = new[] { new { Amount = 149.00m, Description = "Deductible", Type = 1 } },
                    Equipment = new[] { new { Color = "Black", InStock = true, ItemType = "Phone", Manufacturer = "Acme", Model = "A1" } } } }));
            _fees.Add(JObject.FromObject(new { FeeId = 1, ProductCode = "CP-BILL", ProductName = "CityPower Bill", FeeValue = 2.00m, MinFee = 1.00m, MaxFee = 5.00m }));
        }

        private void AddBrand(string name, string country, string service, string paymentType, string key, string value)
        {
            _brands.Add(JObject.FromObject(new { BrandName = name, CountryCode = country, ServiceName = service, PaymentType = paymentType,
                TemplateUrl = $"{BaseUrl}/templates/{name.ToLowerInvariant()}", Constraints = new[] { new { Key = key, Value = value } } }));
        }

        private void Route(string method, string pattern, Func<string[], JToken, HttpListenerRequest, object> handler)
        {
            _routes.Add(Tuple.Create(method, pattern, handler));
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            object body;
            try
            {
                var request = context.Request;
                if (request.Headers["X-IAS-APIKEY"] != ApiKey || request.Headers["Authorization"] != "IAS-TOKEN " + ApiToken)
                {
                    throw new ApiError(401, new { Message = "Invalid API key or token" });
                }
                var path = request.Url.AbsolutePath.Substring("/POS/".Length).Trim('/');
                var segments = path.Split('/').Select(Uri.UnescapeDataString).ToArray();
                var route = _routes.FirstOrDefault(r => r.Item1 == request.HttpMethod && Matches(r.Item2.Split('/'), segments))
                    ?? throw new ApiError(404, new { Message = $"No route for {request.HttpMethod} {path}" });
                var text = new StreamReader(request.InputStream).ReadToEnd();
                var json = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
                lock (_transactions) { body = route.Item3(segments, json, request); }
            }
            catch (ApiError e)
            {
                status = e.Status;
                body = e.Body;
            }
            catch (Exception e)
            {
                status = 500;
                body = new { Message = e.Message };
            }
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            if (status == 422) { context.Response.StatusDescription = "Unprocessable Entity"; }
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static bool Matches(string[] pattern, string[] segments)
        {
            return pattern.Length == segments.Length && pattern.Zip(segments, (p, s) => p == "*" || p == s).All(m => m);
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static ApiError BadRequest(string message) => new ApiError(400, new { Message = message });

        private static ApiError Unprocessable(int code, string type, string message)
        {
            return new ApiError(422, new { Errors = new[] { new { ErrorCode = code, ErrorType = type, ErrorMessage = message } } });
        }

        private static object ProductJson(Product p, decimal amount)
        {
            return new { Amount = amount, ProductCode = p.Code, ProductName = p.Name, CarrierProductSku = p.Sku,
                Fee = p.Fee, MaxValue = p.Max, MinValue = p.Min, IsCancellable = p.Cancellable };
        }

        private IEnumerable<object> Products(string brand, string service) => _products.Where(p => Same(p.Brand, brand) && p.Service == service)
            .Select(p => ProductJson(p, p.Min == p.Max ? p.Min : 0));

        private Account FindAccount(string brand, string identifier)
        {
            return _accounts.FirstOrDefault(a => Same(a.Brand, brand) && (a.Number == identifier || a.Phones.Contains(identifier)))
                ?? throw BadRequest($"Account {identifier} not found for {brand}");
        }

        private decimal FeeFor(Product product, decimal amount)
        {
            var custom = _fees.FirstOrDefault(f => (string)f["ProductCode"] == product.Code);
            if (custom != null)
            {
                return Math.Min(Math.Max((decimal)custom["FeeValue"], (decimal)custom["MinFee"]), (decimal)custom["MaxFee"]);
            }
            return Math.Round(product.Fee + amount * product.FeePercent / 100, 2);
        }

        private Product FindProduct(string service, string code)
        {
            return _products.FirstOrDefault(p => p.Code == code && (service == null || p.Service == service)) ?? throw BadRequest($"Unknown product {code}");
        }

        /// <summary>Checks the product and the amount, then keeps the payment as a transaction.</summary>
        private Transaction Pay(string service, JToken order, string account, string requestId)
        {
            var code = (string)order?["ProductCode"];
            var amount = (decimal?)order?["Amount"] ?? 0;
            var product = FindProduct(service, code);
            if (amount < product.Min || amount > product.Max)
            {
                throw Unprocessable(1001, "Validation", $"Amount {amount:0.00} is outside {product.Min:0.00}-{product.Max:0.00} for {code}");
            }
            var transaction = new Transaction { RequestId = string.IsNullOrEmpty(requestId) ? null : requestId, ConfirmationId = $"CNF{++_sequence}",
                Brand = product.Brand, ProductCode = code, ProductName = product.Name, Account = account, Amount = amount,
                Fee = FeeFor(product, amount), Time = DateTime.Now, Cancellable = product.Cancellable };
            _transactions.Add(transaction);
            return transaction;
        }

        private static string Receipt(Transaction t) => $"{t.ProductName} {t.Account} paid {t.Amount:0.00} fee {t.Fee:0.00} total {t.Amount + t.Fee:0.00} conf {t.ConfirmationId}";

        private static string Receipts(IEnumerable<Transaction> payments) => string.Join(Environment.NewLine, payments.Select(Receipt));

        private static object Compensation(Transaction t)
        {
            var compensation = Math.Round(t.Amount * 0.02m, 2);
            return new { DealerCompensation = compensation, DealerDebit = t.Amount + t.Fee - compensation };
        }

        private static object OrderResult(Transaction t) => new { ProductCode = t.ProductCode, CarrierConfirmationID = "C-" + t.ConfirmationId, ConfirmationID = t.ConfirmationId };

        private object BillPayLookup(string brand, string type, string identifier)
        {
            var a = FindAccount(brand, identifier);
            return new { AccountNumber = a.Number, PhoneNumber = a.Phones.FirstOrDefault(), CustomerName = a.Name, CurrentBalance = a.Balance, PastDueBalance = a.PastDue,
                DueDate = a.DueDate, LastPaymentDate = a.LastPaymentDate, PastPaymentAmount = a.LastPaymentAmount, Products = Products(brand, "BillPay"),
                Metadata = new { Brand = a.Brand, LookupType = type } };
        }

        private object BillPayment(JToken body)
        {
            var account = (string)body["AccountNumber"];
            var results = body["Order"].Select(o => Pay("BillPay", o, account, (string)body["RequestId"])).ToList();
            foreach (var t in results)
            {
                var a = _accounts.FirstOrDefault(x => x.Brand == t.Brand && x.Number == account);
                if (a != null) { a.Balance -= t.Amount; a.LastPaymentAmount = t.Amount; a.LastPaymentDate = t.Time; }
            }
            return new { PaymentResults = results.Select(t => new { t.ProductCode, CarrierConfirmationID = "C-" + t.ConfirmationId, ConfirmationID = t.ConfirmationId,
                TransactionCompensationDetails = new[] { Compensation(t) } }), Receipt = Receipts(results),
                Metadata = new { CustomerName = (string)body["CustomerName"] } };
        }

        private IEnumerable<object> BrandsByName(string name)
        {
            return _brands.Where(b => ((string)b["BrandName"]).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(b => new { BrandName = b["BrandName"], CountryCode = b["CountryCode"], CountryName = Countries[(string)b["CountryCode"]],
                    ServiceName = b["ServiceName"], PaymentType = b["PaymentType"], TemplateUrl = b["TemplateUrl"] });
        }

        private object ILDLookup(string brand, string identifier)
        {
            var a = FindAccount(brand, identifier);
            return new { CustomerName = a.Name, AccountNumber = a.Number, PhoneNumber = a.Phones.FirstOrDefault(), CurrentBalance = a.Balance.ToString("0.00", CultureInfo.InvariantCulture),
                IsEligibleForPromo = a.Balance < 5, Products = Products(brand, "ILD"), Metadata = new { RegisteredNumbers = string.Join(",", a.Phones) } };
        }

        private object ILDResult(Account a, IEnumerable<Transaction> payments = null)
        {
            return new { AccountNumber = a.Number, RegisteredNumbers = string.Join(",", a.Phones), AccessNumbers = "18005550199",
                PaymentResults = payments?.Select(OrderResult), Receipt = payments == null ? null : Receipts(payments),
                Metadata = new { Balance = a.Balance } };
        }

        private object ILDPayment(JToken body)
        {
            var payments = body["Order"].Select(o => Pay("ILD", o, (string)body["AccountNumber"], (string)body["RequestId"])).ToList();
            var a = FindAccount(payments[0].Brand, (string)body["AccountNumber"]);
            a.Balance += payments.Sum(t => t.Amount);
            return ILDResult(a, payments);
        }

        private object ILDPhone(JToken body, bool add)
        {
            var a = FindAccount((string)body["Brand"], (string)body["AccountNumber"]);
            var phone = (string)body["PhoneNumber"];
            var max = int.Parse((string)_brands.First(b => Same((string)b["BrandName"], a.Brand))["Constraints"][0]["Value"]);
            if (add && a.Phones.Contains(phone)) { throw Unprocessable(2001, "Validation", $"{phone} is already registered"); }
            if (add && a.Phones.Count >= max) { throw Unprocessable(2002, "Validation", $"At most {max} phone numbers"); }
            if (!add && !a.Phones.Remove(phone)) { throw Unprocessable(2003, "Validation", $"{phone} is not registered"); }
            if (add) { a.Phones.Add(phone); }
            return ILDResult(a);
        }

        private object ILDUpdate(JToken body)
        {
            var a = FindAccount((string)body["Brand"], (string)body["AccountNumber"]);
            a.FirstName = (string)body["FirstName"];
            a.LastName = (string)body["LastName"];
            return ILDResult(a);
        }

        private JObject FindClaim(string brand, string claimId)
        {
            return _claims.FirstOrDefault(c => Same((string)c["Brand"], brand) && (string)c["ClaimID"] == claimId)
                ?? throw BadRequest($"Claim {claimId} not found");
        }

        private object InsuranceLookup(string brand, string claimId, string phone)
        {
            var claim = FindClaim(brand, claimId);
            if ((string)claim["PhoneNumber"] != phone) { throw BadRequest($"Claim {claimId} does not belong to {phone}"); }
            var product = _products.First(p => p.Service == "Insurance" && Same(p.Brand, brand));
            return new { Customer = claim["Customer"], Product = ProductJson(product, (decimal)claim["Premium"]) };
        }

        private object InsurancePayment(JToken body)
        {
            var order = body["ProductOrder"];
            var claim = FindClaim(FindProduct("Insurance", (string)order?["ProductCode"]).Brand, (string)body["ClaimID"]);
            if ((bool)claim["Paid"]) { throw Unprocessable(3001, "Validation", $"Claim {claim["ClaimID"]} is already paid"); }
            if ((decimal?)order["Amount"] != (decimal)claim["Premium"]) { throw Unprocessable(3002, "Validation", $"The premium is {claim["Premium"]:0.00}"); }
            var t = Pay("Insurance", order, (string)body["ClaimID"], (string)body["RequestID"]);
            claim["Paid"] = true;
            return new { ReceiptText = Receipt(t), ContactInfoMessage = $"{body["CustomerName"]}, we will call {body["PhoneNumber"]} about shipping", ConfirmationID = t.ConfirmationId };
        }

        private object PinPayment(JToken body)
        {
            var t = Pay("Pins", body["Order"], "", (string)body["RequestId"]);
            // The PIN is computed locally from the confirmation id's hash code rather than issued
            // by any provider; D10 pads to ten digits and the digit filter drops a minus sign, so
            // four, three and three digits are always there.
            var digits = string.Concat(t.ConfirmationId.GetHashCode().ToString("D10").Where(char.IsDigit).Take(10));
            return new { Pin = $"{digits.Substring(0, 4)}-{digits.Substring(4, 3)}-{digits.Substring(7)}", SerialNumber = $"SN{_sequence:D8}",
                Receipt = Receipt(t), ConfirmationID = t.ConfirmationId, TransactionCompensationDetails = Compensation(t) };
        }

        private IEnumerable<object> Reports(string brand, string identifier)
        {
            return _transactions.Where(t => Same(t.Brand, brand) && t.Account == identifier)
                .Select(t => new { Date = t.Time.ToString("s"), t.Brand, t.ProductName, TotalAmount = t.Amount + t.Fee, Username, ConfirmationID = t.ConfirmationId });
        }

        private IEnumerable<object> BranchReport(string from, string to)
        {
            var fromTime = JsonConvert.DeserializeObject<DateTime>(from ?? throw BadRequest("fromDate is required"));
            var toTime = JsonConvert.DeserializeObject<DateTime>(to ?? throw BadRequest("toDate is required"));
            return _transactions.Where(t => t.Time >= fromTime && t.Time <= toTime && !t.Cancelled)
                .Select(t => new { Date = t.Time.ToString("s"), t.Brand, AccountID = t.Account, t.ProductCode, t.ProductName, Payment = t.Amount, t.Fee,
                    TotalAmount = t.Amount + t.Fee, Username, ConfirmationID = t.ConfirmationId });
        }

        private object UpdateFees(JToken body)
        {
            foreach (var fee in body)
            {
                var product = FindProduct(null, (string)fee["ProductCode"]);
                if ((decimal)fee["MinFee"] > (decimal)fee["MaxFee"]) { throw Unprocessable(4001, "Validation", "MinFee is above MaxFee"); }
                var kept = _fees.FirstOrDefault(f => (int)f["FeeId"] == (int)fee["FeeId"]);
                if (kept == null)
                {
                    kept = new JObject { ["FeeId"] = _fees.Count == 0 ? 1 : _fees.Max(f => (int)f["FeeId"]) + 1 };
                    _fees.Add(kept);
                }
                kept["ProductCode"] = product.Code;
                kept["ProductName"] = string.IsNullOrEmpty((string)fee["ProductName"]) ? product.Name : fee["ProductName"];
                foreach (var field in new[] { "FeeValue", "MinFee", "MaxFee" }) { kept[field] = fee[field]; }
            }
            return new { CustomFeeCollection = _fees };
        }

        private object DynamicFee(string amount, string code)
        {
            var product = FindProduct("Topups", code);
            if (!decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)) { throw BadRequest($"Invalid amount {amount}"); }
            return new { TopupFee = new { ProductCode = code, Fee = FeeFor(product, value) } };
        }

        private object TopupLookup(string brand, string country, string phone)
        {
            var products = _products.Where(p => p.Service == "Topups" && Same(p.Brand, brand) && Same(p.Country, country)).ToList();
            if (products.Count == 0) { throw BadRequest($"No top-ups for {brand} in {country}"); }
            return new { PhoneNumber = phone, Metadata = new { Carrier = brand, Country = Countries[country.ToUpperInvariant()] },
                Products = products.Select(p => new { Country = new { DialCode = "+52", CountryCode = p.Country, Name = Countries[p.Country] }, IsFeeDynamic = p.FeePercent > 0,
                    Comment = $"{p.Min:0}-{p.Max:0} MXN", Amount = 0, ProductCode = p.Code, ProductName = p.Name, CarrierProductSku = p.Sku, Fee = p.Fee,
                    MaxValue = p.Max, MinValue = p.Min, IsCancellable = p.Cancellable }) };
        }

        private object TopupPayment(JToken body)
        {
            var payments = body["Order"].Select(o => Pay("Topups", o, (string)body["PhoneNumber"], (string)body["RequestId"])).ToList();
            return new { ConfirmationID = payments[0].ConfirmationId, Receipt = Receipts(payments),
                Metadata = new { RequestId = (string)body["RequestId"], PhoneNumber = (string)body["PhoneNumber"] },
                PaymentResults = payments.Select(t => new { t.ProductCode, CarrierConfirmationID = "C-" + t.ConfirmationId, ConfirmationID = t.ConfirmationId,
                    TransactionCompensationDetails = Compensation(t) }) };
        }

        private object Cancel(Func<Transaction, string> key, string id)
        {
            var t = _transactions.FirstOrDefault(x => !string.IsNullOrEmpty(id) && key(x) == id);
            if (t == null || t.Cancelled) { throw Unprocessable(5001, "Cancel", t == null ? $"Transaction {id} not found" : $"Transaction {id} is already cancelled"); }
            if (!t.Cancellable) { throw Unprocessable(5002, "Cancel", $"{t.ProductName} can't be cancelled"); }
            t.Cancelled = true;
            return new { CancelledOrder = new { t.Amount, t.ProductCode }, ConfirmationID = t.ConfirmationId };
        }

        private object UtilityLookup(string brand, string identifier)
        {
            var a = FindAccount(brand, identifier);
            return new { CustomerName = a.Name, AccountNumber = a.Number, PhoneNumber = a.Phones.FirstOrDefault(), Products = Products(brand, "Utility") };
        }

        private object UtilityPayment(JToken body)
        {
            var account = (string)body["AccountNumber"];
            var payments = body["Order"].Select(o => Pay("Utility", o, account, (string)body["RequestId"])).ToList();
            var a = FindAccount(payments[0].Brand, account);
            a.Balance -= payments.Sum(t => t.Amount);
            return new { AccountNumber = account, Receipt = Receipts(payments),
                Metadata = new { Balance = a.Balance }, PaymentResults = payments.Select(OrderResult) };
        }

        private object UtilityCustomer(JToken body, bool create)
        {
            var brand = (string)body["Brand"];
            var number = (string)body["AccountNumber"];
            var a = _accounts.FirstOrDefault(x => Same(x.Brand, brand) && x.Number == number);
            if (create == (a != null)) { throw Unprocessable(6001, "Customer", create ? $"Account {number} already exists" : $"Account {number} not found"); }
            if (create) { _accounts.Add(a = new Account { Brand = brand, Number = number }); }
            a.FirstName = (string)body["FirstName"];
            a.LastName = (string)body["LastName"];
            a.Zip = (string)body["ZipCode"];
            a.Phones = new List<string> { (string)body["PhoneNumber"] };
            return new { AccountNumber = a.Number, CustomerName = a.Name };
        }
    }
}

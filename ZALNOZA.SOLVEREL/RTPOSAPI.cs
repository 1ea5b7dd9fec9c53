/*
 * Wraps a REST point-of-sale API. Each endpoint method on RestApi builds a RestRequest, attaches
 * the key and token headers, runs it on a new RestClient and hands the response to ParseResponse.
 * ParseResponse stores the status and a readable error text in StatusCode and StatusDescription,
 * which the next request overwrites, so callers read them right after each call. Lookups for
 * brands, products, reports and fees cache their lists in protected fields that index accessors
 * such as GetBrand read, so the lookup has to run before its accessor. The Extensions methods
 * flatten result objects and lists into CSV text, and the classes at the end shape the request and
 * response bodies.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZALNOZA.SOLVEREL
{
    public class CertInfo
    {
        public string SerialNum { get; set; }
        public string Subject { get; set; }
        public DateTime Effective { get; set; }
        public DateTime Expiration { get; set; }
        public X509Certificate Cert { get; set; }
    }

    /// <summary>
    /// Reflection-based text export used by the result classes and by the report and pin methods to
    /// hand lists back as plain CSV strings.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// To CSV
        /// </summary>
        /// <param name="o">Input Data</param>
        /// <param name="noHeader">Omit the header names</param>
        /// <returns></returns>
        public static string ToCSV(this object o, bool noHeader = false)
        {
            // A null object yields an empty string, with no header line either.
            if (o == null)
            {
                return "";
            }

            StringBuilder ret = new StringBuilder();
            StringBuilder header = new StringBuilder();
            Type t = o.GetType();
            // Only properties of type string, int, decimal, DateTime, DateTime? and bool produce a
            // column; any other type, such as a list or nested object, is skipped in both header
            // and row, so the two lines keep the same column count.
            foreach (PropertyInfo pi in t.GetProperties())
            {
                if (pi.PropertyType == typeof(string))
                {
                    // Header names are written as bare property names without quoting.
                    header.Append(pi.Name + ",");
                    // String values are wrapped in double quotes and inner quotes are doubled, so a
                    // value that holds a quote or a line break stays one column. A null string
                    // becomes an empty pair of quotes.
                    ret.Append("\"" + pi.GetValue(o)?.ToString().Replace("\"", "\"\"") + "\",");
                }
                else if (pi.PropertyType == typeof(int))
                {
                    header.Append(pi.Name + ",");
                    // Numbers are written unquoted; decimals use the invariant culture, so 12.50 is
                    // "12.50" in every culture and never adds a column.
                    ret.Append(pi.GetValue(o) + ",");
                }
                else if (pi.PropertyType == typeof(decimal))
                {
                    header.Append(pi.Name + ",");
                    ret.Append(((decimal)pi.GetValue(o)).ToString(CultureInfo.InvariantCulture) + ",");
                }
                else if (pi.PropertyType == typeof(DateTime) || pi.PropertyType == typeof(Nullable<DateTime>))
                {
                    header.Append(pi.Name + ",");
                    // A null DateTime? boxes to null, so the column is left empty rather than
                    // quoted.
                    if (pi.GetValue(o) == null)
                    {
                        ret.Append(",");
                    }
                    else
                    {
                        DateTime dt = (DateTime)pi.GetValue(o);
                        // The parameterless ToString uses the current culture's date format, so
                        // the text differs between machines; the surrounding quotes keep any comma
                        // in that format inside one column.
                        string str = dt.ToString();
                        ret.Append("\"" + str + "\"" + ",");
                    }
                }
                else if (pi.PropertyType == typeof(bool))
                {
                    header.Append(pi.Name + ",");
                    // A bool is written through its own ToString, giving True or False unquoted.
                    ret.Append(pi.GetValue(o) + ",");
                }
            }
            // Drops the trailing comma from each builder. This needs at least one property of a
            // handled type, because shortening an empty builder throws.
            header.Length--;
            ret.Length--;
            if (noHeader)
            {
                return ret.ToString();
            }
            else
            {
                // Example: an object with string Name "a" and int Qty 2 gives the line Name,Qty
                // then the line "a",2 joined by the platform newline; with noHeader only "a",2 is
                // returned.
                return header + Environment.NewLine + ret;
            }
        }

        /// <summary>
        /// Reads only a Dictionary&lt;string, object&gt;; any other input, including null, gives an
        /// empty string. The noHeader argument has no effect on the result.
        /// </summary>
        public static string MetadataToCSV(this object o, bool noHeader = false)
        {
            StringBuilder ret = new StringBuilder();


            if (o is Dictionary<string, object> dict)
            {
                foreach (KeyValuePair<string, object> kvp in dict)
                {
                    // Each entry becomes one key|value line with no quoting; the value goes
                    // through string concatenation, so a null value leaves nothing after the bar.
                    ret.AppendLine(kvp.Key + "|" + kvp.Value);
                }
            }

            return ret.ToString();
        }

        /// <summary>
        /// Turns any IList into one CSV block by calling ToCSV per item. A non-list input or an
        /// empty list gives an empty string.
        /// </summary>
        public static string ListToCSV(this object o)
        {
            StringBuilder ret = new StringBuilder();
            bool noHeader = false;
            if (o is System.Collections.IList list)
            {
                foreach (var item in list)
                {
                    // Only the first item carries the header, and the flag turns true after the
                    // first item even if that item was null and produced an empty line. Example:
                    // two products give a header line, then one value line for each.
                    ret.AppendLine(ToCSV(item, noHeader));
                    noHeader = true;
                }
            }

            return ret.ToString();
        }
    }

    /// <summary>
    /// Client for the API. Instances hold credentials, the last status and the cached lookup lists,
    /// so one instance should serve one caller at a time.
    /// </summary>
    public class RestApi
    {
        #region Local Variables
        /// <summary>
        /// Every request path below is resolved against this base when a method creates its client,
        /// so a change takes effect on the next call.
        /// </summary>
        public string BaseUrl { get; set; } = "https://api.incommagentsolutions.biz/POS";

        /// <summary>
        /// Sent on every request by AddDefaultHeaders, together with ApiToken; both are read at
        /// call time, not in the constructor.
        /// </summary>
        public string ApiKey { get; set; }
        public string ApiToken { get; set; }

        // used to return http Status Code and error code from API
        public string StatusCode { get; set; }
        /// <summary>
        /// Holds the reason phrase, extended by ParseResponse with error text from 400 and 422
        /// bodies.
        /// </summary>
        public string StatusDescription { get; set; }

        // for log file
        public string LogFile { get; set; }
        /// <summary>
        /// Response bodies are written only when this is true and LogFile is not blank.
        /// </summary>
        public bool LogResponse { get; set; }
        #endregion

        #region fields
        /// <summary>
        /// Caches filled by the lookup methods and read by the index accessors. Each lookup first
        /// replaces its list with a new empty one, so a failed lookup leaves zero items rather than
        /// the previous result.
        /// </summary>
        protected List<Brand> _brands;
        protected List<BrandModel> _brandsByName;
        protected List<ProductModel> _lookupModels;
        protected List<ReportModel> _reports;
        protected List<CustomFee> _productFees;
        #endregion

        #region constructors
        public RestApi() { }
        public RestApi(string apiKey,string apiToken)
        {
            ApiKey = apiKey;
            ApiToken = apiToken;
        }
        #endregion

        #region methods
        /// <summary>
        /// The token goes in the Authorization header after the IAS-TOKEN prefix, and the key in
        /// its own header; every endpoint method calls this before executing.
        /// </summary>
        protected void AddDefaultHeaders(RestRequest request)
        {
            request.AddHeader("Accept", "application/json");
            request.AddHeader("X-IAS-APIKEY", ApiKey);
            request.AddHeader("Authorization", "IAS-TOKEN " + ApiToken);
        }
        /// <summary>
        /// Appends the message and then a newline in two separate writes; any file error is
        /// swallowed so logging can never make an API call fail.
        /// </summary>
        protected void Log(string msg)
        {
            if (LogResponse && !string.IsNullOrWhiteSpace(LogFile))
            {
                try
                {
                    System.IO.File.AppendAllText(LogFile, msg);
                    System.IO.File.AppendAllText(LogFile, Environment.NewLine);
                }
                catch (Exception) { }
            }

        }
        /// <summary>
        /// Runs after every request. It records the status first, then adds detail taken from the
        /// body for 400 and 422 responses and logs the body in every case.
        /// </summary>
        protected void ParseResponse(IRestResponse response)
        {
            // StatusCode holds the text of the HttpStatusCode enum, such as OK or BadRequest, not
            // the number.
            StatusCode = response.StatusCode.ToString();
            StatusDescription = response.StatusDescription;

            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                try
                {
                    Log(response.Content);
                    // A 400 body is expected to carry a single Message; deserialization errors are
                    // swallowed and the plain reason phrase stays.
                    var ret = JsonConvert.DeserializeObject<IASMessage>(response.Content);
                    if (ret != null && !string.IsNullOrWhiteSpace(ret.Message))
                    {
                        // Example: Message "Invalid amount" with reason "Bad Request" gives
                        // "Invalid amount : Bad Request".
                        StatusDescription = string.Format("{0} : {1}", ret.Message, StatusDescription);
                    }

                }
                catch (Exception)
                {
                }
            }
            else if (response.StatusCode == (HttpStatusCode)422)
            {

                try
                {
                    string stat = StatusDescription;
                    // The description is cleared first so the error lines come before the original
                    // reason phrase, which is appended last. If the body deserializes to null the
                    // description stays empty; a body without an error list keeps the reason phrase.
                    StatusDescription = "";
                    Log(response.Content);
                    // A 422 body is read as a list of errors. If the body is not valid JSON, the
                    // exception lands in the catch after the description was cleared, so it stays
                    // empty.
                    var ret = JsonConvert.DeserializeObject<IASErrors>(response.Content);
                    if (ret != null)
                    {
                        foreach (var error in ret.Errors ?? new List<ErrorInfo>())
                        {
                            // Example: code 1001, type Validation, message "Amount too low" adds
                            // the line "1001 (Validation) - Amount too low".
                            StatusDescription += string.Format("{0} ({1}) - {2}", error.ErrorCode, error.ErrorType, error.ErrorMessage) + Environment.NewLine;
                        }
                        if (!string.IsNullOrWhiteSpace(stat))
                        {
                            StatusDescription += stat;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Every other status, success included, only logs the body; StatusDescription
                // keeps the reason phrase.
                Log(response.Content);
            }
        }
        #endregion

        #region BillPayController
        /// <summary>
        /// Customers
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="type"></param>
        /// <param name="accountIdentifier"></param>
        /// <returns></returns>
        public Customer GetBillPay(string brand, string type, string accountIdentifier)
        {

            RestClient client = new RestClient(BaseUrl);

            // Each placeholder in braces is filled by the AddUrlSegment call with the same name,
            // so names must match exactly.
            var request = new RestRequest("BillPay/{brand}/{type}/{accountIdentifier}", Method.GET);
            request.AddUrlSegment("brand", brand);
            request.AddUrlSegment("type", type);
            request.AddUrlSegment("accountIdentifier", accountIdentifier);

            AddDefaultHeaders(request);

            IRestResponse<Customer> response = client.Execute<Customer>(request);
            ParseResponse(response);

            // Data is null when no body could be deserialized, for example after an error status,
            // so callers check StatusCode before using it.
            return response.Data;
        }

        /// <summary>
        /// Payment
        /// </summary>
        /// <param name="productCode">Product Code</param>
        /// <param name="customerName">Customer Name</param>
        /// <param name="phoneNumber">Phone Number</param>
        /// <param name="accountNumber">Account Number</param>
        /// <param name="amount">Amount</param>
        /// <returns></returns>
        public BillPayResult BillPayment(string productCode, string customerName, string phoneNumber, string accountNumber, decimal amount)
        {
            // The request id is sent as an empty string and the order holds exactly one line for
            // the given product and amount.
            PaymentModel payment = new PaymentModel()
            {
                RequestId = "",
                CustomerName = customerName,
                PhoneNumber = phoneNumber,
                AccountNumber = accountNumber,
                Order = new List<Order>() { new Order() { Amount = amount, ProductCode = productCode }
                }
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("BillPay/Payment", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(payment);

            AddDefaultHeaders(request);

            IRestResponse<BillPayResult> response = client.Execute<BillPayResult>(request);
            ParseResponse(response);

            return response.Data;
        }
        #endregion

        #region BrandController
        /// <summary>
        /// Returns the number of brands now cached; any non-OK status leaves the cache empty and
        /// returns 0.
        /// </summary>
        public int GetAllBrands()
        {
            _brands = new List<Brand>();
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Brand/GetAllBrands", Method.GET);

            AddDefaultHeaders(request);

            IRestResponse<List<Brand>> response = client.Execute<List<Brand>>(request);
            ParseResponse(response);
            // Only a 200 replaces the empty list, so GetBrand after a failed call returns null for
            // every index.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                _brands = response.Data;
            }

            return _brands.Count;
        }

        public int GetBrandsByBrandName(string brand)
        {
            _brandsByName = new List<BrandModel>();
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Brand/GetBrandsByBrandName/{brand}", Method.GET);
            request.AddUrlSegment("brand", brand);

            AddDefaultHeaders(request);

            IRestResponse<List<BrandModel>> response = client.Execute<List<BrandModel>>(request);
            ParseResponse(response);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                _brandsByName = response.Data;
            }

            return _brandsByName.Count;
        }

        /// <summary>
        /// Returns null when nothing is cached or the index is at or past the end; the caller must
        /// pass a non-negative index.
        /// </summary>
        public Brand GetBrand(int index)
        {
            if (_brands?.Count > 0 && index < _brands.Count)
            {
                return _brands[index];
            }
            return null;
        }
        /// <summary>
        /// Same bounds rule as GetBrand, over the list filled by GetBrandsByBrandName.
        /// </summary>
        public BrandModel GetBrandByName(int index)
        {
            if (_brandsByName?.Count > 0 && index < _brandsByName.Count)
            {
                return _brandsByName[index];
            }
            return null;
        }
        #endregion

        #region ILDController
        /// <summary>
        /// This API returns a list of products available for specific Brand name and account number.
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="accountIdentifier"></param>
        /// <returns></returns>
        public ILDLookupModel GetListOfProducts(string brand, string accountIdentifier)
        {
            // The product cache is emptied before the request, so GetProduct returns null for
            // every index if this lookup fails.
            _lookupModels = new List<ProductModel>();
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("ILD/{brand}/{accountIdentifier}", Method.GET);
            request.AddUrlSegment("brand", brand);
            request.AddUrlSegment("accountIdentifier", accountIdentifier);

            AddDefaultHeaders(request);
            IRestResponse<ILDLookupModel> response = client.Execute<ILDLookupModel>(request);
            ParseResponse(response);
            // On 200 the product list is cached and its size copied into Count; a missing list
            // counts as empty.
            if (response.StatusCode == HttpStatusCode.OK && response.Data != null)
            {
                _lookupModels = response.Data.Products ?? new List<ProductModel>();
                response.Data.Count = _lookupModels.Count;
            }
            else if (response?.Data != null)
            {
                response.Data.Count = 0;
            }
            // Returns null when no body could be deserialized.
            return response.Data;
        }

        /// <summary>
        /// Retrieves item stored in array index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ProductModel GetProduct(int index)
        {
            // Same bounds rule as GetBrand, over the products cached by GetListOfProducts.
            if (_lookupModels?.Count > 0 && index < _lookupModels.Count)
            {
                return _lookupModels[index];
            }
            return null;
        }

        /// <summary>
        /// Initiating a payment
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="accountNumber"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public ILDResult ILDPayment(string productCode, string accountNumber, string phoneNumber, decimal amount)
        {
            // Builds a one-line order for the given product and amount, bound to the account and
            // phone number.
            ILDPaymentModel payment = new ILDPaymentModel()
            {
                AccountNumber = accountNumber,
                PhoneNumber = phoneNumber,
                Order = new List<ILDOrder>() { new ILDOrder() { ProductCode = productCode, Amount = amount } }
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("ILD/Payment", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(payment);

            AddDefaultHeaders(request);

            IRestResponse<ILDResult> response = client.Execute<ILDResult>(request);
            ParseResponse(response);

            return response.Data;
        }

        /// <summary>
        /// Remove Phone Number
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="accountNumber"></param>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        public bool ILDRemovePhoneNumber(string brand, string accountNumber, string phoneNumber)
        {
            ILDAccountModel model = new ILDAccountModel()
            {
                AccountNumber = accountNumber,
                Brand = brand,
                PhoneNumber = phoneNumber,
            };
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("ILD/RemovePhoneNumber", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            IRestResponse<ILDResult> response = client.Execute<ILDResult>(request);
            ParseResponse(response);
            // Only an exact 200 counts as success, so 201 or 204 return false; the parsed
            // ILDResult body is not returned.
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Edits a current customer profile
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="accountNumber"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <returns></returns>
        public bool ILDUpdateCustomerAccount(string brand, string accountNumber, string firstName, string lastName)
        {
            // Phone number and zip code are left unset; only the brand, account and name fields
            // are sent.
            CustomerModel model = new CustomerModel()
            {
                AccountNumber = accountNumber,
                Brand = brand,
                FirstName = firstName,
                LastName = lastName
            };
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("ILD/UpdateCustomerAccount", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            IRestResponse<ILDResult> response = client.Execute<ILDResult>(request);
            ParseResponse(response);
            // Success rule is the same as ILDRemovePhoneNumber: true only on status 200.
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Adds a phone number to customers profile
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="accountNumber"></param>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        public bool ILDAddPhoneNumber(string brand, string accountNumber, string phoneNumber)
        {
            // Sends the same account model shape as ILDRemovePhoneNumber, to the add endpoint.
            ILDAccountModel model = new ILDAccountModel()
            {
                AccountNumber = accountNumber,
                Brand = brand,
                PhoneNumber = phoneNumber,
            };
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("ILD/AddPhoneNumber", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            IRestResponse<ILDResult> response = client.Execute<ILDResult>(request);
            ParseResponse(response);
            return response.StatusCode == HttpStatusCode.OK;

        }
        #endregion

        #region InsuranceController
        /// <summary>
        /// Retrieving the Premium Amount owed for this claim
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="claimID"></param>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        public InsuranceModel GetInsurance(string brand, string claimID, string phoneNumber)
        {

            RestClient client = new RestClient(BaseUrl);

            // Placeholder names here are lower-case, and the AddUrlSegment calls below use the
            // same spelling.
            var request = new RestRequest("Insurance/{brand}/{claimid}/{phonenumber}", Method.GET);
            request.AddUrlSegment("brand", brand);
            request.AddUrlSegment("claimid", claimID);
            request.AddUrlSegment("phonenumber", phoneNumber);

            AddDefaultHeaders(request);

            IRestResponse<InsuranceModel> response = client.Execute<InsuranceModel>(request);
            ParseResponse(response);

            return response.Data;
        }
        /// <summary>
        /// Initiating a payment
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="customerName"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="claimID"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public InsuranceResult InsurancePayment(string productCode, string customerName, string phoneNumber, string claimID, decimal amount)
        {
            // Unlike the other payments, the order here is a single ProductOrder object, not a
            // list.
            InsurancePaymentModel payment = new InsurancePaymentModel()
            {
                CustomerName = customerName,
                PhoneNumber = phoneNumber,
                ClaimID = claimID,
                ProductOrder = new ProductOrder() { ProductCode = productCode, Amount = amount }
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Insurance/Payment", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(payment);

            AddDefaultHeaders(request);

            IRestResponse<InsuranceResult> response = client.Execute<InsuranceResult>(request);
            ParseResponse(response);

            return response.Data;
        }
        #endregion

        #region PinsController
        /// <summary>
        /// If the brand is entered, API returns all PINS for this brand
        /// </summary>
        /// <param name="brand"></param>
        /// <returns></returns>
        public string GetPins(string brand)
        {

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Pins/{brand}", Method.GET);
            request.AddUrlSegment("brand", brand);

            AddDefaultHeaders(request);

            IRestResponse<List<ProductModel>> response = client.Execute<List<ProductModel>>(request);
            ParseResponse(response);
            // The products come back as CSV text with one header line and one line per product, or
            // an empty string when no body was parsed.
            if (response.Data != null)
            {
                return response.Data.ListToCSV();
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Initiating a payment
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public PinsResult PinPayment(string productCode, decimal amount)
        {
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Pins/Payment", Method.POST) { RequestFormat = DataFormat.Json };
            // A new GUID is made on each call, so repeating the call sends a request with a new
            // id; Metadata is sent as an empty object.
            PinPayment payment = new PinPayment()
            {
                RequestId = Guid.NewGuid().ToString(),
                Order = new PinOrder() { Amount = amount, ProductCode = productCode },
                Metadata = new object(),
            };
            request.AddBody(payment);

            AddDefaultHeaders(request);

            IRestResponse<PinsResult> response = client.Execute<PinsResult>(request);
            ParseResponse(response);

            return response.Data;
        }
        #endregion

        #region ReportsController
        /// <summary>
        /// Get Report
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="accountIdentifier"></param>
        /// <returns></returns>
        public int GetReports(string brand, string accountIdentifier)
        {

            // The report cache is emptied first, so a failed call returns 0 and GetReport returns
            // null.
            _reports = new List<ReportModel>();
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Reports/{brand}/{accountIdentifier}", Method.GET);
            request.AddUrlSegment("brand", brand);
            request.AddUrlSegment("accountIdentifier", accountIdentifier);
            AddDefaultHeaders(request);

            IRestResponse<List<ReportModel>> response = client.Execute<List<ReportModel>>(request);
            ParseResponse(response);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                _reports = response.Data;
            }

            return _reports.Count;
        }
        /// <summary>
        /// Retrieves item stored in array index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ReportModel GetReport(int index)
        {
            // Same bounds rule as GetBrand, over the reports cached by GetReports.
            if (_reports?.Count > 0 && index < _reports.Count)
            {
                return _reports[index];
            }
            return null;
        }
        /// <summary>
        /// Branch Transaction Report
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public string GetBranchTransactionReport(string from, string to)
        {
            DateTime fromTime;
            // Parses with the current culture; text that does not parse falls back to midnight
            // today.
            if (!DateTime.TryParse(from, out fromTime))
            {
                fromTime = DateTime.Today;
            }
            DateTime toTime;
            // An unparsable end falls back to the current moment, so two bad inputs ask for the
            // report from midnight to now.
            if (!DateTime.TryParse(to, out toTime))
            {
                toTime = DateTime.Now;
            }

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Reports/GetBranchTransactionReport/", Method.GET);
            // SerializeObject turns a DateTime into ISO 8601 text wrapped in JSON double quotes,
            // and those quotes are part of the query value that is sent.
            request.AddQueryParameter("fromDate", JsonConvert.SerializeObject(fromTime));
            request.AddQueryParameter("toDate", JsonConvert.SerializeObject(toTime));

            AddDefaultHeaders(request);

            IRestResponse<List<BranchTransactionReport>> response = client.Execute<List<BranchTransactionReport>>(request);
            ParseResponse(response);
            if (response.Data != null)
            {
                // Report rows become CSV with one header line; string fields are quoted and the
                // decimal amounts use the invariant culture.
                return response.Data.ListToCSV();
            }
            return "";
        }
        #endregion

        #region SettingsController

        /// <summary>
        /// Retrieving custom product fees order by  product name    
        /// </summary>
        /// <returns></returns>
        public ProductFeesResult GetProductFees()
        {
            // The fee cache is reset before the request, so GetFee returns null after a failed
            // call.
            _productFees = new List<CustomFee>();
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Settings/ProductFees", Method.GET);

            AddDefaultHeaders(request);

            IRestResponse<ProductFeesResult> response = client.Execute<ProductFeesResult>(request);
            // The fees are cached before ParseResponse runs; the order does not matter since
            // ParseResponse only reads the response. A missing collection sets the cache to null,
            // which GetFee's null check handles.
            if (response.StatusCode == HttpStatusCode.OK && response.Data != null)
            {
                _productFees = response.Data.CustomFeeCollection;
            }
            ParseResponse(response);
            return response.Data;
        }
        /// <summary>
        /// Updating Transactions Fees
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="feeId"></param>
        /// <param name="value"></param>
        /// <param name="minfee"></param>
        /// <param name="maxfee"></param>
        /// <param name="productName"></param>
        /// <returns></returns>
        public bool UpdateProductFees(string productCode, int feeId, decimal value, decimal minfee, decimal maxfee, string productName)
        {
            // The endpoint receives a JSON array holding one fee entry built from the arguments.
            List<CustomFee> model = new List<CustomFee> { new CustomFee
            {
                ProductCode=productCode,
                FeeId=feeId,
                FeeValue=value,
                MinFee=minfee,
                MaxFee=maxfee,
                ProductName=productName
            } };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Settings/UpdateProductFees", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            // The untyped Execute does not deserialize the body; success is judged only by status
            // 200.
            IRestResponse response = client.Execute(request);
            ParseResponse(response);
            return response.StatusCode == HttpStatusCode.OK;
        }
        /// <summary>
        /// Retrieves item stored in array index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public CustomFee GetFee(int index)
        {
            // Same bounds rule as GetBrand, over the fees cached by GetProductFees.
            if (_productFees?.Count > 0 && index < _productFees.Count)
            {
                return _productFees[index];
            }
            return null;
        }
        #endregion

        #region TopupsController
        /// <summary>
        /// Get Topup Products
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="countryCode"></param>
        /// <param name="phoneNumber"></param>
        /// <returns></returns>
        public RTRCustomer GetTopupProducts(string brand, string countryCode, string phoneNumber)
        {
            RestClient client = new RestClient(BaseUrl);

            // Placeholder names must match the three AddUrlSegment calls below.
            var request = new RestRequest("Topups/{brand}/{countryCode}/{phoneNumber}", Method.GET);
            request.AddUrlSegment("brand", brand);
            request.AddUrlSegment("countryCode", countryCode);
            request.AddUrlSegment("phoneNumber", phoneNumber);

            AddDefaultHeaders(request);

            IRestResponse<RTRCustomer> response = client.Execute<RTRCustomer>(request);
            ParseResponse(response);

            return response.Data;
        }

        public TopupFeeResult GetDynamicFee(string productCode, decimal amount)
        {
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Topups/GetDynamicFee/{amount}/{productCode}", Method.GET);
            // The invariant culture keeps an amount of 10.5 as "10.5" in the URL in every culture.
            request.AddUrlSegment("amount", amount.ToString(CultureInfo.InvariantCulture));
            // The product code follows the amount in the path, matching the order of the template
            // above.
            request.AddUrlSegment("productCode", productCode);

            AddDefaultHeaders(request);

            IRestResponse<TopupFeeResult> response = client.Execute<TopupFeeResult>(request);
            ParseResponse(response);

            return response.Data;
        }
        /// <summary>
        /// Payment
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public RTRResult TopupPayment(string productCode, string phoneNumber, decimal amount)
        {
            // A new GUID is made per call, the order is a one-item list, and Metadata is sent as
            // an empty object.
            TopupsPaymentModel payment = new TopupsPaymentModel()
            {
                RequestId = Guid.NewGuid().ToString(),
                PhoneNumber = phoneNumber,
                Order = new List<ProductOrder>() { new ProductOrder() { ProductCode = productCode, Amount = amount } },
                Metadata = new object()
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Topups/Payment", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(payment);

            AddDefaultHeaders(request);

            IRestResponse<RTRResult> response = client.Execute<RTRResult>(request);
            ParseResponse(response);

            return response.Data;
        }
        #endregion

        #region TransactionController
        /// <summary>
        /// Cancels a transaction
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public string CancelByRequestId(string requestID, string reason)
        {
            CancelByRequestIdModel model = new CancelByRequestIdModel()
            {
                RequestId = requestID,
                Reason = reason
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Transaction/CancelByRequestId", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            IRestResponse<CancelledResult> response = client.Execute<CancelledResult>(request);
            ParseResponse(response);
            // Returns the confirmation id from the body, or null when no body was parsed.
            return response.Data?.ConfirmationID;
        }
        /// <summary>
        /// Cancels a transaction by confirmation id
        /// </summary>
        /// <param name="confirmationID"></param>
        /// <param name="reason"></param>
        /// <returns></returns>
        public string CancelByConfirmationId(string confirmationID, string reason)
        {
            CancelByConfirmationIdModel model = new CancelByConfirmationIdModel()
            {
                ConfirmationID = confirmationID,
                Reason = reason
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Transaction/CancelByConfirmationId", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            IRestResponse<CancelledResult> response = client.Execute<CancelledResult>(request);
            ParseResponse(response);
            // Same return rule as CancelByRequestId: null when no body was parsed.
            return response.Data?.ConfirmationID;
        }
        #endregion

        #region UtilityController
        /// <summary>
        /// Get Utility Services
        /// </summary>
        /// <param name="brand"></param>
        /// <param name="accountIdentifier"></param>
        /// <returns></returns>
        public LookupModel GetUtility(string brand, string accountIdentifier)
        {

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Utility/{brand}/{accountIdentifier}", Method.GET);
            request.AddUrlSegment("brand", brand);
            request.AddUrlSegment("accountIdentifier", accountIdentifier);

            AddDefaultHeaders(request);

            // Data is null when the body could not be deserialized; check StatusCode first.
            IRestResponse<LookupModel> response = client.Execute<LookupModel>(request);
            ParseResponse(response);

            return response.Data;
        }
        /// <summary>
        /// Initiates a payment
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="accountNumber"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public UtilityResult UtilityPayment(string productCode, string phoneNumber, string accountNumber, decimal amount)
        {
            // Request id and metadata are left unset; the order is a one-item list.
            UtilityPayModel payment = new UtilityPayModel()
            {
                PhoneNumber = phoneNumber,
                AccountNumber = accountNumber,
                Order = new List<UtilityOrder>() { new UtilityOrder() { ProductCode = productCode, Amount = amount } }
            };

            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Utility/Payment", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(payment);

            AddDefaultHeaders(request);

            IRestResponse<UtilityResult> response = client.Execute<UtilityResult>(request);
            ParseResponse(response);

            return response.Data;
        }

        public bool UtilityCreateCustomer(string brand , string accountNumber, string firstName, string lastName, string phoneNumber, string zipCode)
        {
            // Unlike ILDUpdateCustomerAccount, all six customer fields are sent, phone number and
            // zip code included.
            CustomerModel model = new CustomerModel()
            {
                Brand = brand,
                AccountNumber = accountNumber,
                FirstName = firstName,
                LastName = lastName,
                PhoneNumber= phoneNumber,
                ZipCode =zipCode
            };
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Utility/CreateCustomer", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            // The body is not deserialized; true only on status 200.
            IRestResponse response = client.Execute(request);
            ParseResponse(response);
            return response.StatusCode == HttpStatusCode.OK;
        }

        public bool UtilityUpdateCustomer(string brand, string accountNumber, string firstName, string lastName, string phoneNumber, string zipCode)
        {
            CustomerModel model = new CustomerModel()
            {
                Brand = brand,
                AccountNumber = accountNumber,
                FirstName = firstName,
                LastName = lastName,
                PhoneNumber = phoneNumber,
                ZipCode = zipCode
            };
            RestClient client = new RestClient(BaseUrl);

            var request = new RestRequest("Utility/UpdateCustomer", Method.POST) { RequestFormat = DataFormat.Json };
            request.AddBody(model);

            AddDefaultHeaders(request);

            IRestResponse response = client.Execute(request);
            ParseResponse(response);
            // True only on status 200, like UtilityCreateCustomer.
            return response.StatusCode == HttpStatusCode.OK;
        }
        #endregion
    }

    /// <summary>
    /// Shape ParseResponse reads from a 422 body; a missing Errors list is treated as empty there.
    /// </summary>
    public class IASErrors
    {
        public List<ErrorInfo> Errors { get; set; }
    }
    public class ErrorInfo
    {
        public int ErrorCode { get; set; }
        public string ErrorType { get; set; }
        public string ErrorMessage { get; set; }
    }
    /// <summary>
    /// Shape ParseResponse reads from a 400 body; only a non-blank Message is prefixed to the
    /// description.
    /// </summary>
    public class IASMessage
    {
        public string Message { get; set; }
    }
    public class MetadataInfo
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// Row type for the branch report. Through ToCSV each property becomes one column, in the order
    /// reflection lists them; Date is a string, so it is quoted rather than formatted.
    /// </summary>
    public class BranchTransactionReport
    {
        public string Date { get; set; }
        public string Brand { get; set; }
        public string AccountID { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal Payment { get; set; }
        public decimal Fee { get; set; }
        public decimal TotalAmount { get; set; }
        public string Username { get; set; }
        public string ConfirmationID { get; set; }
    }
    public class CustomerModel
    {
        public string Brand { get; set; }
        public string AccountNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string ZipCode { get; set; }
    }
    public class UtilityResult
    {
        public string AccountNumber { get; set; }
        public string Receipt { get; set; }
        public object Metadata { get; set; }

        public List<ProductOrderResult> PaymentResults { get; set; }
        /// <summary>
        /// Computed on each read; a null list gives an empty string instead of throwing.
        /// </summary>
        public string PaymentResultsAsCSV { get { if (PaymentResults == null) return ""; return PaymentResults.ListToCSV(); } }

    }
    public class ProductOrderResult
    {
        public string ProductCode { get; set; }
        public string CarrierConfirmationID { get; set; }
        public string ConfirmationID { get; set; }
    }
    public class UtilityPayModel
    {
        public string RequestId { get; set; }
        public string PhoneNumber { get; set; }
        public string AccountNumber { get; set; }
        public List<UtilityOrder> Order { get; set; }
        public object Metadata { get; set; }
    }
    public class UtilityOrder
    {
        /// <summary>
        /// ToCSV writes a decimal like this with the invariant culture, so a value such as 10.5
        /// keeps its point in every culture.
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// see Portal->Products for correct code
        /// </summary>
        public string ProductCode { get; set; }
    }
    public class LookupModel
    {
        public string CustomerName { get; set; }
        public string AccountNumber { get; set; }
        public string PhoneNumber { get; set; }
        public List<ProductModel> Products { get; set; }
        /// <summary>
        /// Computed on each read: one header line and a line per product, or an empty string when
        /// Products is null.
        /// </summary>
        public string ProductsAsCSV { get { if (Products == null) return ""; return Products.ListToCSV(); } }

    }
    public class TopupsPaymentModel
    {
        public string RequestId { get; set; }
        public string PhoneNumber { get; set; }
        public List<ProductOrder> Order { get; set; }
        public object Metadata { get; set; }
    }
    public class RTRResult
    {
        public string ConfirmationID { get; set; }
        public string Receipt { get; set; }
        public object Metadata { get; set; }
        /// <summary>
        /// Gives key|value lines only when Metadata is a Dictionary&lt;string, object&gt;; any
        /// other object gives an empty string.
        /// </summary>
        public string MetadataAsCSV { get { if (Metadata == null) return ""; return Extensions.MetadataToCSV(Metadata); } }

        public List<PaymentOrderResult> PaymentResults { get; set; }
        /// <summary>
        /// Computed on each read; a null list gives an empty string.
        /// </summary>
        public string PaymentResultsAsCSV { get { if (PaymentResults == null) return ""; return PaymentResults.ListToCSV(); } }

    }
}

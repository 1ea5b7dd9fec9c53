/*
 * Drives a web inventory service over HTTPS. Init picks a client certificate and hands it to the
 * shared WebNet client. Each public operation first logs in through a three-step SAML single
 * sign-on exchange, then makes one REST call to ship, receive, search locations or list stock.
 * InventoryLogin decides success from the returned page title and also sets IsProd from the login
 * URL, so every later endpoint choice follows the URL last used to log in. Most failures come back
 * as strings starting with ERROR or Error rather than as exceptions. The remaining classes are
 * Json.NET shapes for the stock responses and the combined result.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using ZALNOZA.SOLVEREL.Inventory.Cert;
using ZALNOZA.SOLVEREL.Inventory.Web;

namespace ZALNOZA.SOLVEREL.Inventory.Alreren
{
	/// <summary>
	/// IsProd and htmlBrowser are rewritten by every login, so calls on one instance affect each
	/// other's endpoint choice and parsed page.
	/// </summary>
	public class AlrerenEngine
	{
		/// <summary>
		/// Each Dev/Prod pair differs only in host domain. Methods choose between them with IsProd,
		/// so the .biz hosts are used whenever the last login URL contained .biz.
		/// </summary>
		const string DevSubmitInStockUrlBase = "https://management.alreren123.biz/Inventory/api/InventoryMgmtApi/GetListStockUnitsByPage?";
		const string ProdSubmitInStockUrlBase = "https://management.alreren123.com/Inventory/api/InventoryMgmtApi/GetListStockUnitsByPage?";

		const string DevAlrerenSSOUrl = @"https://sso.alreren123.biz/";
        const string ProdAlrerenSSOUrl = @"https://sso.alreren123.com/";
       
        const string DevAlrerenInventoryUrl = "https://management.alreren123.biz/Inventory#/receiving";
        const string ProdAlrerenInventoryUrl = "https://management.alreren123.com/Inventory#/receiving";
        
        const string DevMagicScanUrl = @"https://management.alreren123.biz/Inventory/api/InventoryMgmtApi/MagicBoxScanIn";
        const string ProdMagicScanUrl = @"https://management.alreren123.com/Inventory/api/InventoryMgmtApi/MagicBoxScanIn";
       
        const string DevMagicScanOutUrl = @"https://management.alreren123.biz/Inventory/api/InventoryMgmtApi/MagicBoxScanOut";
        const string ProdMagicScanOutUrl = @"https://management.alreren123.com/Inventory/api/InventoryMgmtApi/MagicBoxScanOut";
       
        const string DevInventoryLogoutUrl = @"https://management.alreren123.biz/Inventory/Home/LogOut";
        const string ProdInventoryLogoutUrl = @"https://management.alreren123.com/Inventory/Home/LogOut";

		const string DevSkuLookupUrlBase = @"https://management.alreren123.biz/Inventory/api/InventoryMgmtApi/ListHandsetsByPage?";
        const string ProdSkuLookupUrlBase = @"https://management.alreren123.com/Inventory/api/InventoryMgmtApi/ListHandsetsByPage?";
        /// <summary>
        /// Created once in the constructor and reused. Init copies the subject filter into it
        /// before asking for a certificate.
        /// </summary>
        CertManager certMan;

		/// <summary>
		/// Set by Init, but every login overwrites it from the login URL, so it reflects the most
		/// recent login rather than the Init argument.
		/// </summary>
		public bool IsProd { get; set; }
		/// <summary>
		/// Assigned only when Init finds a certificate; it stays null otherwise.
		/// </summary>
		public string CurrentIASCertificateSubject { get; private set; }
		/// <summary>
		/// Assigned only when Init fails; a later successful Init does not clear it.
		/// </summary>
		public string InitError { get; private set; }
        public string SubjectContains { get; set; } = "=branch.";

        /// <summary>
        /// Holds the parser for the page fetched at the latest login step. Login and InventoryLogin
        /// replace it at each step, so its contents reflect only the last one.
        /// </summary>
        private HtmlBrowser htmlBrowser;

		public AlrerenEngine()
		{
			certMan = new CertManager();
		}

        /// <summary>
        /// This is the only place in this class that gives WebNet.Instance a certificate, and none
        /// of the public request methods call it themselves.
        /// </summary>
        public bool Init(bool isProd, string subjectContains)
        {
            this.IsProd = isProd;
            this.SubjectContains = subjectContains;
            // Copied to the manager before the lookup below, so any use of it there sees this
            // call's value rather than the previous one.
            certMan.SubjectContains = SubjectContains;
            CertInfo IASCertificate = certMan.GetIASCertificate();

            // A null result is reported as an empty store and returns false without touching
            // WebNet.
            if (IASCertificate != null)
            {
                CurrentIASCertificateSubject = certMan.CurrentIASCertificateSubject;
                WebNet.Instance.Init(IASCertificate.Cert);
                return true;
            }
            else
            {
                InitError = "ERROR: IAS Cert Store Count Is 0";
                return false;
            }
        }

        public string GetCertListString()
        {
            return certMan.CertListString;
        }

        /// <summary>
        /// Ship serials to a branch (or warehouse) method
        /// </summary>
        /// <param name="url"></param>
        /// <param name="serials"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="toBranch"></param>
        /// <param name="locationType"></param>
        /// <returns></returns>
        public async Task<string> ShipSerials(string url, string[] serials, string username, string password, string toBranch, string locationType = "1")
        {
			// A null or empty location type falls back to "1". Both numbers are checked before any
			// network call: toBranch "0042" becomes 42, while "12a" returns the error without
			// logging in.
			if (String.IsNullOrEmpty(locationType))
			{
				locationType = "1";
			}
			int tBranch, loctype;

			if (!int.TryParse(toBranch, out tBranch))
				return "ERROR: Branch is not a valid number.";

			if (!int.TryParse(locationType, out loctype))
				return "ERROR: LocationType is not a valid number.";
			
            string result = null;
                        
            // Every public operation logs in again on each call; only a final page titled
            // Inventory Management counts as success.
            bool LoggedIn = await InventoryLogin(url, username, password);
            if (LoggedIn == true)
            {
				result = await SubmitSerialsShip(serials, tBranch, loctype);
            }
            else
            {
                result = "ERROR: Failed to Login";
            }

            return result;
        }

        /// <summary>
        /// Receive serials method
        /// </summary>
        /// <param name="url"></param>
        /// <param name="serialLines"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<string> ReceiveSerials(string url, string[] serialLines, string username, string password)
		{
			string result = null;

			// Serial lines are passed through unchanged as the request's serial number array, with
			// no destination.
			bool LoggedIn = await InventoryLogin(url, username, password);
			if (LoggedIn == true)
			{
				result = await SubmitSerialsReceive(serialLines);
			}
			else
			{
				result = "ERROR: Failed to Login";
			}

			return result;
		}

        /// <summary>
        /// Search mehtod
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="searchField"></param>
        /// <param name="searchFilter"></param>
        /// <returns></returns>
        public async Task<string> SearchShipDestination(string url, string username, string password, string searchField, SearchFilter searchFilter)
		{
			// Unlike the other public operations, this one turns any exception, including one
			// raised during login, into an ERROR string that includes the stack trace.
			try
			{
			    var result = "";
				bool LoggedIn = await InventoryLogin(url, username, password);
								
				if (LoggedIn == true)
				{
				    result = await SearchDestination(searchField, searchFilter);
				}
				else
				{
				    result = "ERROR: Failed to Login";
				}

				return result;
			}
			catch (Exception ex)
			{
				return $"ERROR: {ex.Message}{Environment.NewLine}{ex.StackTrace}";
			}
		}

        /// <summary>
        /// Lookup skus marked as InStock in inventory
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<string> InStockItems(string url, string username, string password, string pageSize = "100", string length = "100", string direction = "asc")
        {
            var result = "";

            // direction and length shape the stock listing, while pageSize and length are passed
            // again to every per-SKU serial lookup it triggers.
            bool LoggedIn = await InventoryLogin(url, username, password);

            if (LoggedIn == true) { result = await SubmitInStockItems(direction, pageSize, length); }
            else { result = "ERROR: Failed to Login"; }

            return result;
        }

        /// <summary>
        /// Get serial based of sku
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public async Task<string> GetSerial(string url, string username, string password, string sku, string length, string pageSize)
        {
            var result = "";

            bool LoggedIn = await InventoryLogin(url, username, password);

            if (LoggedIn == true) { result = await GetSerialsBySku(sku, pageSize, length); }
            else { result = "ERROR: Failed to Login"; }

            return result;
        }

        /// <summary>
        /// Builds a fixed grid query for one SKU: eight column descriptors, sorted by the last-scan
        /// column descending, starting at row 0, with carrierCode fixed to METRO. Only sku, length,
        /// pageSize and the timestamp vary, and the raw response string is returned without
        /// parsing.
        /// </summary>
        private async Task<string> GetSerialsBySku(string sku, string pageSize, string length)
        {
            // Milliseconds since the Unix epoch, truncated to a whole number: a span of 1.2345
            // seconds gives "1234". It is sent as the _ parameter, so successive URLs differ.
            var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            var milliseconds = ((long)timeSpan.TotalMilliseconds).ToString();

            var baseUrl = (IsProd) ? ProdSkuLookupUrlBase : DevSkuLookupUrlBase;
            // sku, length and pageSize are inserted as given, without URL escaping, so they must
            // already be query-safe.
            var querystring = $"{ baseUrl }draw=1&columns%5B0%5D%5Bdata%5D=&columns%5B0%5D%5Bname%5D=&columns%5B0%5D%5Bsearchable%5D=false&columns%5B0%5D%5Borderable%5D=false&columns%5B0%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B0%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B1%5D%5Bdata%5D=SerialNumber&columns%5B1%5D%5Bname%5D=&columns%5B1%5D%5Bsearchable%5D=true&columns%5B1%5D%5Borderable%5D=true&columns%5B1%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B1%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B2%5D%5Bdata%5D=LastScanDateFormat&columns%5B2%5D%5Bname%5D=&columns%5B2%5D%5Bsearchable%5D=true&columns%5B2%5D%5Borderable%5D=true&columns%5B2%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B2%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B3%5D%5Bdata%5D=LastScanUsername&columns%5B3%5D%5Bname%5D=&columns%5B3%5D%5Bsearchable%5D=true&columns%5B3%5D%5Borderable%5D=true&columns%5B3%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B3%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B4%5D%5Bdata%5D=LockStatus&columns%5B4%5D%5Bname%5D=&columns%5B4%5D%5Bsearchable%5D=true&columns%5B4%5D%5Borderable%5D=true&columns%5B4%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B4%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B5%5D%5Bdata%5D=ShipmentDateFormat&columns%5B5%5D%5Bname%5D=&columns%5B5%5D%5Bsearchable%5D=true&columns%5B5%5D%5Borderable%5D=true&columns%5B5%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B5%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B6%5D%5Bdata%5D=SapDeliveryNumber&columns%5B6%5D%5Bname%5D=&columns%5B6%5D%5Bsearchable%5D=true&columns%5B6%5D%5Borderable%5D=true&columns%5B6%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B6%5D%5Bsearch%5D%5Bregex%5D=false&columns%5B7%5D%5Bdata%5D=PoNumber&columns%5B7%5D%5Bname%5D=&columns%5B7%5D%5Bsearchable%5D=true&columns%5B7%5D%5Borderable%5D=true&columns%5B7%5D%5Bsearch%5D%5Bvalue%5D=&columns%5B7%5D%5Bsearch%5D%5Bregex%5D=false&order%5B0%5D%5Bcolumn%5D=2&order%5B0%5D%5Bdir%5D=desc&start=0&length={ length }&search%5Bvalue%5D=&search%5Bregex%5D=false&carrierCode=METRO&sku={ sku }&totalQuantity=1&pageNumber=1&pageSize={ pageSize }&_={ milliseconds }";

            return await WebNet.Instance.HttpsGetRequestString(querystring);
        }

        /// <summary>
        /// Fetches the in-stock SKU list, then fetches each returned handset's serials one request
        /// at a time, and returns both as one serialized ReturnObject. With zero records,
        /// SerialResults is null.
        /// </summary>
        private async Task<string> SubmitInStockItems(string direction, string pageSize, string length)
        {
            var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1));
            var milliseconds = ((long)timeSpan.TotalMilliseconds).ToString();

            var baseUrl = (IsProd) ? ProdSubmitInStockUrlBase : DevSubmitInStockUrlBase;
            // Only direction, length and the timestamp vary. The listing sorts by the first column
            // (ItemCode) and always starts at row 0, so only the first length rows come back.
            var querystring = $"{ baseUrl }&columns[0][data]=ItemCode&columns[0][name]=&columns[0][searchable]=true&columns[0][orderable]=true&columns[0][search][value]=&columns[0][search][regex]=false&columns[1][data]=Description&columns[1][name]=&columns[1][searchable]=true&columns[1][orderable]=true&columns[1][search][value]=&columns[1][search][regex]=false&columns[2][data]=Quantity&columns[2][name]=&columns[2][searchable]=true&columns[2][orderable]=true&columns[2][search][value]=&columns[2][search][regex]=false&order[0][column]=0&order[0][dir]={ direction }&start=0&length={ length }&search[value]=&search[regex]=false&_={ milliseconds }";
            var stringResult = await WebNet.Instance.HttpsGetRequestString(querystring);

            try
            {
                var inStockSkuResponseObject = JsonConvert.DeserializeObject<SkuResponseObject>(stringResult);

                if (inStockSkuResponseObject.recordsTotal > 0)
                {
                    // The array is sized from recordsTotal but filled only for the handsets
                    // actually returned: recordsTotal 250 with 100 handsets leaves slots 100 to
                    // 249 null in the output. If more handsets arrive than recordsTotal, the index
                    // overruns and the catch below returns the conversion error.
                    var serialResult = new SerialResultStore[inStockSkuResponseObject.recordsTotal];
                    var handsets = inStockSkuResponseObject.handsets;

                    for (int i = 0; i < handsets.Length; i++)
                    {
                        var item = handsets[i];
                        // Each SKU costs one extra sequential GET. A response that fails to
                        // deserialize ends the whole listing through the catch below.
                        var serialByItemString = await GetSerialsBySku(item.ItemCode, pageSize, length);
                        var serialResultObject = JsonConvert.DeserializeObject<SerialResultObject>(serialByItemString);

                        serialResult[i] = new SerialResultStore() { ItemNumber = item.ItemCode, serialResultObject = serialResultObject };
                    }

                    var returnObject = new ReturnObject() {
                        SerialResults = serialResult,
                        InStockSkuResults = inStockSkuResponseObject
                    };

                    return JsonConvert.SerializeObject(returnObject);
                }
                else
                {
                    var returnObject = new ReturnObject()
                    {
                        SerialResults = null,
                        InStockSkuResults = inStockSkuResponseObject
                    };

                    return JsonConvert.SerializeObject(returnObject);
                }
            }
            catch (Exception exception)
            {
                // This prefix is "Error:" rather than the "ERROR:" used elsewhere, so callers
                // matching on case see a different string.
                return $"Error: Failed to convert result | Exception: {exception.Message}";
            }
        }

        /// <summary>
        /// Returns the raw location-search response for one field. The empty-input and
        /// unknown-filter checks return before any request is made.
        /// </summary>
        private async Task<string> SearchDestination(string searchField, SearchFilter searchFilter)
        {
			// Build search Url
			string searchUrl = IsProd ? "https://management.alreren123.com/Inventory/api/InventoryMgmtApi/GetSearchLocations?"
									  : "https://management.alreren123.biz/Inventory/api/InventoryMgmtApi/GetSearchLocations?";

			string fullUrl = string.Empty;

            // Each filter fills exactly one query field and sends 0 or an empty string for the
            // others; the search text goes into the URL encoded.
            if (String.IsNullOrEmpty(searchField))
				return "ERROR: Invalid Search parameter";
			searchField = Uri.EscapeDataString(searchField);
			// Search requested
			switch (searchFilter)
			{
				case SearchFilter.Address:
					// Example: searching "12 Main St" by Address sends address=12%20Main%20St,
					// with branchCode and warehouseId at 0 and the other text fields empty.
					fullUrl = $"{searchUrl}address={searchField}&branchCode=0&businessName=&carrierCode=METRO&warehouseId=0&zip=";
					break;
				case SearchFilter.BranchID:
					fullUrl = $"{searchUrl}address=&branchCode={searchField}&businessName=&carrierCode=METRO&warehouseId=0&zip=";  
					break;
				case SearchFilter.LocationName:
					fullUrl = $"{searchUrl}address=&branchCode=0&businessName={searchField}&carrierCode=METRO&warehouseId=0&zip=";
					break;
				case SearchFilter.WarehouseID:
					fullUrl = $"{searchUrl}address=&branchCode=0&businessName=&carrierCode=METRO&warehouseId={searchField}&zip=";
					break;
				case SearchFilter.ZipCode:
					fullUrl = $"{searchUrl}address=&branchCode=0&businessName=&carrierCode=METRO&warehouseId=0&zip={searchField}";
					break;
				// Reached for any integer cast to SearchFilter outside 0 to 4.
				default:
					return "ERROR: Invalid Search filter";
			}

			// Kept as a guard although every switch branch that does not return sets fullUrl.
			if (string.IsNullOrEmpty(fullUrl))
				return "ERROR: Invalid Search URL";
	
			var searchResult = await WebNet.Instance.HttpsGetRequestString(fullUrl);

			return searchResult;
		}

		/// <summary>
		/// Runs the SSO exchange and judges success only by the final page's title. Parse
		/// exceptions give false, but exceptions thrown inside Login happen outside the try and
		/// reach the caller.
		/// </summary>
		private async Task<bool> InventoryLogin(string url, string username, string password)
        {
            Logger.Log("{0}", "InventoryLogin Called");
            // The environment comes from the login URL: any URL containing ".biz" selects the Dev
            // endpoints for every later request, and anything else selects Prod, whatever Init was
            // given.
            IsProd = !url.Contains(".biz");

            string loginPage = await Login(url, username, password);
            Logger.Log("Login Result: {0}", loginPage);
            try
            {
				htmlBrowser = new HtmlBrowser(loginPage);
                string pageTitle = htmlBrowser.GetSingleTagInnerText("title");
                Logger.Log("Inventory Page Title: {0}", pageTitle);
                // The comparison is exact and case-sensitive. An error string returned by Login
                // ends as false, either here or through the catch.
                if (pageTitle.Equals("Inventory Management"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("InventoryLogin Is False: {0}", ex.Message);
                return false;
            }

            return false;
        }

		/// <summary>
		/// Posts a scan-out with the parsed branch as destination entity and the location type as
		/// destination type. Sku is sent empty, and the response string is returned unparsed.
		/// </summary>
		private async Task<string> SubmitSerialsShip(string[] serials, int toBranch, int locationType) {
			var json = JsonConvert.SerializeObject(new InventoryRequest {
				CarrierCode = "METRO",
				SerialNumbers = serials,
				Sku = "",
				DestinationEntityId = toBranch,
				DestinationTypeId = locationType
			});

			var content = new StringContent(json, Encoding.UTF8, "application/json");

			return await WebNet.Instance.HttpsPostRequestString(this.IsProd ? ProdMagicScanOutUrl : DevMagicScanOutUrl, content, null);
		}

        /// <summary>
        /// Uses IsProd from the last login to pick the host. Success means the returned page has a
        /// non-empty action on the element with id theform. The GET itself is outside the try, so
        /// its exceptions reach the caller.
        /// </summary>
        public async Task<bool> InventoryLogout()
        {
            var queryStr = $"{(this.IsProd ? ProdInventoryLogoutUrl : DevInventoryLogoutUrl)}?ReturnUrl={ (this.IsProd ? ProdAlrerenInventoryUrl : DevAlrerenInventoryUrl) }";
            var logoutBrowser = new HtmlBrowser(await WebNet.Instance.HttpsGetRequestString(queryStr));

            try {
               return logoutBrowser.GetAttributeById("theform", "action").Length > 0;
            } catch(Exception ex) {
                Logger.Log("Logout Failed: {0}", ex.Message);

                return false;
            }
        }

		/// <summary>
		/// Same request shape as shipping, but with both destination ids set to 0 and posted to the
		/// scan-in endpoint.
		/// </summary>
		private async Task<string> SubmitSerialsReceive(string[] serialLines)
		{
			var json = JsonConvert.SerializeObject(new InventoryRequest
			{
				CarrierCode = "METRO",
				SerialNumbers = serialLines,
				Sku = "",
				DestinationEntityId = 0,
				DestinationTypeId = 0
			});

            var content = new StringContent(json, Encoding.UTF8, "application/json");

            return await WebNet.Instance.HttpsPostRequestString(this.IsProd ? ProdMagicScanUrl : DevMagicScanUrl, content, null);
        }

		/// <summary>
		/// Performs the SAML login in three POSTs and returns the final page, or the first page if
		/// it is already the inventory page. Each step parses the previous response, reads the form
		/// action and hidden fields, and posts them on. If a field cannot be read, it returns a
		/// "Cannot Capture attributes in AuthN" string instead, which InventoryLogin then treats as
		/// a failed login.
		/// </summary>
		private async Task<string> Login(string url, string username, string password)
        {
			string postRep = await WebNet.Instance.HttpsGetRequestString(url);
			Logger.Log("postRep Result: {0}", postRep);
			htmlBrowser = new HtmlBrowser(postRep);
            try
            {
                // A different title or an exception here both lead on to the SAML steps. The
                // exception case is only logged, and the same page is then parsed for the form.
                if (htmlBrowser.GetSingleTagInnerText("title").Equals("Inventory Management"))
                {
                    return postRep;
                }
            }
            catch
            {
                Logger.Log("{0}", "Already logged in redirect");
            }


            // Step 1: the start page must contain a form with id theForm and inputs named
            // SAMLRequest and RelayState; these are reposted to the form's action.
            string postURL = string.Empty, saml = string.Empty, relayState = string.Empty;
            try
            {
                postURL = htmlBrowser.GetAttributeById("theForm", "action");
                saml = htmlBrowser.GetElementAttributeByName("input","SAMLRequest", "value");
                relayState = htmlBrowser.GetElementAttributeByName("input", "RelayState", "value");
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: {0}", ex.Message);
                return $"Cannot Capture attributes in Auth1 ({ex.Message})";
            }

            Logger.Log("postURL: {0}", postURL);
            Logger.Log("saml: {0}", saml);
            Logger.Log("relayState: {0}", relayState);

            FormUrlEncodedContent formContent1 = new FormUrlEncodedContent(new[] 
            {
                new KeyValuePair<string, string>("RelayState", relayState),
                new KeyValuePair<string, string>("SAMLRequest", saml)
            });
            // The form's action replaces the caller's URL for the first POST; the original URL is
            // not used again.
            url = postURL;

            string authRep = await WebNet.Instance.HttpsPostRequestString(url, formContent1);
			Logger.Log("authRep Result: {0}", authRep);
			htmlBrowser = new HtmlBrowser(authRep);
            // Step 2: submitting credentials needs the first form's action on the sign-in page and
            // the value of the State field.
            string action = String.Empty, state = String.Empty;
            try
            {
                action = htmlBrowser.GetSingleAttributeByTag("form", "action");
                state = htmlBrowser.GetAttributeById("State", "value");
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: {0}", ex.Message);
                return $"Cannot Capture attributes in Auth2 ({ex.Message})";
            }

            Logger.Log("action: {0}", action);
            Logger.Log("state: {0}", state);

            // Credentials are sent as form fields, with no_password empty and the State token from
            // step 2.
            FormUrlEncodedContent formContent2 = new FormUrlEncodedContent(new[] 
            {
                new KeyValuePair<string, string>("no_password", ""),
                new KeyValuePair<string, string>("Password", password),
                new KeyValuePair<string, string>("State", state),
                new KeyValuePair<string, string>("Username", username)
            });
            // The action read in step 2 is appended to the SSO base for the current environment,
            // so it must be a path relative to that host.
            url = (this.IsProd ? ProdAlrerenSSOUrl : DevAlrerenSSOUrl) + action;

            string loginRep = await WebNet.Instance.HttpsPostRequestString(url, formContent2);
			Logger.Log("loginRep Result Length: {0}", loginRep?.Length ?? 0);
			htmlBrowser = new HtmlBrowser(loginRep);
            // Step 3: the response must carry a postForm whose SAMLResponse and RelayState are
            // forwarded. Only the lengths of the response and token are logged.
            string loginReppostURL = string.Empty, loginReprelayState = string.Empty, loginRepsaml = string.Empty;
            try
            {
                loginReppostURL = htmlBrowser.GetAttributeById("postForm", "action");
                loginReprelayState = htmlBrowser.GetAttributeById("RelayState", "value");
                loginRepsaml = htmlBrowser.GetAttributeById("SAMLResponse", "value");
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: {0}", ex.Message);
                return $"Cannot Capture attributes in Auth3 ({ex.Message})";
            }

            Logger.Log("loginReppostURL: {0}", loginReppostURL);
            Logger.Log("loginReprelayState: {0}", loginReprelayState);
            Logger.Log("loginRepsaml Length: {0}", loginRepsaml?.Length ?? 0);

            FormUrlEncodedContent formContent3 = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("RelayState", loginReprelayState),
                new KeyValuePair<string, string>("SAMLResponse", loginRepsaml)
            });

            // Createing url
            url = loginReppostURL;

            // This final response is the page InventoryLogin checks for the title.
            return await WebNet.Instance.HttpsPostRequestString(url, formContent3);
        }
    }

    /// <summary>
    /// Json.NET shape for the in-stock listing; recordsTotal decides whether any serial lookups
    /// run.
    /// </summary>
    public class SkuResponseObject
    {
        public int recordsTotal;
        public int recordsFiltered;
        public Handsets[] handsets;
    }

    public class Handsets
    {
        public string CarrierId;
        public string ItemCode;
        public string Description;
        public int Quantity;
        public string ShipmentDate;
        public string SapDeliveryNumber;
        public string PoNumber;
        public string CarrierCode; 
        public int TotalRecords;
    }

    /// <summary>
    /// Per-SKU serial response. Its record counts are typed as strings here, while
    /// SkuResponseObject uses ints.
    /// </summary>
    public class SerialResultObject
    {
        public string recordsTotal;
        public string recordsFiltered;
        public SerialObject[] handsets;
    }

    public class SerialObject
    {
        public string InventoryId;
        public string CarrierCode;
        public string CarrierId;
        public bool IsLocked;
        public string LockStatus;
        public string LastScanDate;
        public string LastScanDateFormat;
        public string LastScanUsername;
        public string PoNumber;
        public string SapDeliveryNumber;
        public string SerialNumber;
        public string ShipmentDate;
        public string ShipmentDateFormat;
        public string Sku;
        public string Location;
        public string Checked;
        public string TotalRecords;
    }

    /// <summary>
    /// Pairs a SKU with its serial lookup result; SubmitInStockItems creates one for each returned
    /// handset.
    /// </summary>
    public class SerialResultStore
    {
        public string ItemNumber;
        public SerialResultObject serialResultObject;
    }

    /// <summary>
    /// Serialized as the InStockItems result; SerialResults is null when the listing reports no
    /// records.
    /// </summary>
    public class ReturnObject
    {
        public SkuResponseObject InStockSkuResults;
        public SerialResultStore[] SerialResults;
    }

    /// <summary>
    /// Explicit values keep integer casts stable. SearchDestination maps each value to exactly one
    /// query field.
    /// </summary>
    public enum SearchFilter
    {
        BranchID = 0,
        WarehouseID = 1,
        Address = 2,
        LocationName = 3,
        ZipCode = 4
    }
}

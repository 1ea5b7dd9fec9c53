/*
 * Exposes a blocking front end over an AlrerenEngine instance that is driven by properties, along
 * with the helpers it uses. A caller sets the credentials, URL and options on InventorySync, then
 * calls Init to create the engine and select a certificate, and only then calls operations. Each
 * operation reads the current properties, wraps an async engine call and blocks on it through
 * AsyncHelper.RunSync. Logger is a static sink shared by every caller: Init copies its own IsDebug
 * into Logger.IsDebug, and while that is false nothing is written. SearchFilters holds the
 * lowercase words that GetSearchFilter maps onto the engine's SearchFilter values.
 */
using ZALNOZA.SOLVEREL.Inventory.Alreren;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALNOZA.SOLVEREL.Inventory
{
    public static class AsyncHelper
    {
        /// <summary>
        /// Every task goes to the default thread-pool scheduler with no cancellation, so the
        /// delegate starts outside any caller's synchronization context.
        /// </summary>
        private static readonly TaskFactory _taskFactory = new
            TaskFactory(CancellationToken.None,
                        TaskCreationOptions.None,
                        TaskContinuationOptions.None,
                        TaskScheduler.Default);

        /// <summary>
        /// StartNew yields a Task&lt;Task&lt;TResult&gt;&gt;, and Unwrap flattens it.
        /// GetAwaiter().GetResult() blocks and rethrows the inner exception itself rather than an
        /// AggregateException. Because the awaits inside func resume on pool threads, blocking here
        /// does not deadlock a UI or request context that would otherwise be waited on.
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            return _taskFactory
                .StartNew(func)
                .Unwrap<TResult>()
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Same pattern as the generic overload, for tasks without a result.
        /// </summary>
        public static void RunSync(Func<Task> func)
        {
            _taskFactory
                .StartNew(func)
                .Unwrap()
                .GetAwaiter()
                .GetResult();
        }
    }

    public static class Logger
    {
        public static bool IsDebug { get; set; }

        public static void Log(string msg, params object[] args)
        {
            // The message always goes through string.Format, even with no args, so a literal brace
            // in msg must be doubled or a FormatException is thrown.
            var line = string.Format(msg, args);

            // Lines whose format text contains "Result: " are framed by BEGIN/END markers so they
            // stand out in the file, and all other lines are appended bare.
            if (msg.Contains("Result: "))
            {
                Start();
                ToLog(line);
                End();
            }
            else
            {
                ToLog(line);
            }
        }

        public static void Start()
        {
            ToLog(string.Format("{0}{0}*BEGIN ENTRY*{0}{0}", Environment.NewLine));
        }

        public static void End()
        {
            ToLog(string.Format("{0}{0}*END ENTRY*{0}{0}", Environment.NewLine));
        }

        private static void ToLog(string msg)
        {
            // Start and End also go through here, so with IsDebug off the markers are skipped as
            // well.
            if (IsDebug)
            {
                // The path is relative, so the file is created in the process's current directory.
                // Each entry begins with a newline instead of ending with one.
                File.AppendAllText("rt_sync.log", string.Format("{0}{1}", Environment.NewLine, msg));
            }
        }
    }

    public class SearchFilters
    {
        public const string BranchID = "branchid";

        public const string WarehouseID = "warehouseid";

        public const string Address = "address";

        public const string LocationName = "locationname";

        public const string Zipcode = "zipcode";
    }

    /// <summary>
    /// Synchronous facade over AlrerenEngine. Set the properties, call Init, then call the operations.
    /// Each blocks until the portal replies.
    /// </summary>
    public class InventorySync
    {
        public bool IsProd { get; set; }

        public bool IsDebug { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string URL { get; set; }

        public string Serials { get; set; }

        public string ToBranch { get; set; }

        public string SearchField { get; set; }

        public string SearchFilter { get; set; }

        /// <summary>
        /// These string defaults reach the engine unchanged: LocationType goes to ShipSerials, and
        /// ResultLength, PageSize and Direction go to the listing calls.
        /// </summary>
        public string LocationType { get; set; } = "1";

        public string SubjectContains { get; set; } = "=branch.";

        /// <summary>
        /// Stays "NoError" unless Init fails, in which case it takes the engine's error text. A
        /// later successful Init does not reset it.
        /// </summary>
        public string InitError { get; set; } = "NoError";

        public string SearchResult { get; private set; }

        public string ShipSerialsResult { get; private set; }

        public string ReceiveSerialsResult { get; private set; }

        public string SKU { get; set; }

        public string ResultLength { get; set; } = "100";

        public string PageSize { get; set; } = "100";

        public string Direction { get; set; } = "asc";

        /// <summary>
        /// Null until Init runs. Every operation and both certificate getters dereference it, so
        /// Init must be called first.
        /// </summary>
        private AlrerenEngine alreren;

        public InventorySync()
        {
            // A process-wide setting: it limits every ServicePointManager-based connection in the
            // process to TLS 1.1 or 1.2, not only this object's connections.
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }

        public void Init()
        {
            // Set before the first Log call so that the session line below follows this instance's
            // flag. Because Logger is static, the most recent Init decides logging for all
            // instances.
            Logger.IsDebug = IsDebug;

            Logger.Log("Log Session Created - {0}", DateTime.Now.ToShortTimeString());
            alreren = new AlrerenEngine();

            // A failed Init leaves alreren created but without a certificate. InitError holds the
            // reason and the list of available certificates is logged to help pick a
            // SubjectContains value.
            if (!alreren.Init(IsProd, SubjectContains))
            {
                InitError = alreren.InitError;

                Logger.Log("Init failed: {0}", InitError);
                Logger.Log("Available certs: {0}", this.GetCertString());
            }
            else
            {
                Logger.Log("Init Success with cert: {0}", this.GetCurrentIASCertificateSubject());
            }
        }

        public string GetCertString()
        {
            return alreren.GetCertListString();
        }

        public string GetCurrentIASCertificateSubject()
        {
            return alreren.CurrentIASCertificateSubject;
        }

        public string GetInStockItems()
        {
            // Blocks until the engine replies, using PageSize, ResultLength and Direction as they
            // stand at call time.
            return AsyncHelper.RunSync(() => alreren.InStockItems(URL, Username, Password, PageSize, ResultLength, Direction));
        }

        public string GetSerialBySku()
        {
            return AsyncHelper.RunSync(() => GetSerialBySkuAsync(URL, Username, Password, SKU, ResultLength, PageSize));
        }

        private async Task<string> GetSerialBySkuAsync(string url, string username, string password, string sku, string length, string pageSize)
        {
            return await alreren.GetSerial(url, username, password, sku, length, pageSize);
        }

        public string SerialReceive()
        {
            // Split on commas with no trimming: "A1,B2" gives two serials, "A1, B2" keeps the
            // leading space on the second, and an empty string yields one empty serial. A null
            // Serials throws here.
            var serialLines = Serials.Split(',');
            return AsyncHelper.RunSync(() => SubmitSerialsReceiveAsync(URL, Username, Password, serialLines));
        }

        public string SerialShip()
        {
            var serialLines = Serials.Split(',');
            // ToBranch and LocationType are read at call time and passed straight to the engine.
            return AsyncHelper.RunSync(() => SubmitSerialsShipAsync(URL, Username, Password, serialLines, ToBranch, LocationType));
        }

        public string BranchSearch()
        {
            // The text is mapped to the enum before blocking, so an invalid SearchFilter fails
            // without any request being made.
            var sFilter = this.GetSearchFilter(SearchFilter);

            return AsyncHelper.RunSync(() => SearchDestinationAsync(URL, Username, Password, SearchField, sFilter));
        }

        public string Logout()
        {
            // The engine returns a bool, so callers receive "True" or "False" as text.
            var response = AsyncHelper.RunSync(() => SubmitInventoryLogout());
            return response.ToString();
        }

        private async Task<string> SearchDestinationAsync(string url, string username,
                                                     string password, string searchField,
                                                     Alreren.SearchFilter sFilter)
        {
            Logger.Log("Search Destination Called: {0}", url);
            return await alreren.SearchShipDestination(url, username, password, searchField, sFilter);
        }

        private Alreren.SearchFilter GetSearchFilter(string searchFilter)
        {
            Logger.Log("SearchFilter Called: {0}", searchFilter);
            // Fallback for any text that matches none of the words below.
            var sFilter = Alreren.SearchFilter.LocationName;

            // Matching is case-insensitive through ToLower, and a null SearchFilter throws here.
            // For example, "ZipCode" lowers to "zipcode" and selects ZipCode, while an
            // unrecognised word such as "city" keeps the LocationName default.
            if (searchFilter.ToLower().Equals(SearchFilters.BranchID))
            {
                sFilter = Alreren.SearchFilter.BranchID;
            }
            else if (searchFilter.ToLower().Equals(SearchFilters.WarehouseID))
            {
                sFilter = Alreren.SearchFilter.WarehouseID;
            }
            else if (searchFilter.ToLower().Equals(SearchFilters.Address))
            {
                sFilter = Alreren.SearchFilter.Address;
            }
            else if (searchFilter.ToLower().Equals(SearchFilters.LocationName))
            {
                sFilter = Alreren.SearchFilter.LocationName;
            }
            else if (searchFilter.ToLower().Equals(SearchFilters.Zipcode))
            {
                sFilter = Alreren.SearchFilter.ZipCode;
            }

            Logger.Log("SearchFilter Returned: {0}", sFilter.ToString());
            return sFilter;
        }

        private async Task<bool> SubmitInventoryLogout()
        {
            Logger.Log("{0}", "SubmitInventoryLogout Called");
            return await alreren.InventoryLogout();
        }

        private async Task<string> SubmitSerialsShipAsync(string url, string username,
                                                     string password, string[] serials,
                                                     string toBranch, string locationType)
        {
            Logger.Log("{0}", "SubmitSerialsShipAsync Called");
            return await alreren.ShipSerials(url, serials, username, password, toBranch, locationType);
        }

        private async Task<string> SubmitSerialsReceiveAsync(
                                         string url, string username,
                                         string password, string[] serialLines)
        {
            Logger.Log("{0}", "SubmitSerialsReceiveAsync Called");
            return await alreren.ReceiveSerials(url, serialLines, username, password);
        }
    }
}

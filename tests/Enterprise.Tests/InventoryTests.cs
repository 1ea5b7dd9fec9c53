/*
 * Drives InventorySync end to end against the HTTPS portal that PortalStandIn serves. Each test
 * builds a signed-in client through Sync, sets its string properties such as SKU, Serials,
 * ToBranch and SearchFilter, and checks the JSON or ERROR text each call returns. The portal
 * starts once per process and keeps its state between tests, so a serial received or shipped in
 * one test stays that way in the others. OnBlockedUiThread runs a call where posted callbacks
 * never run, so a call that waits on one fails its join instead of returning. Other tests cover
 * certificate selection, the debug log and rcsHTTP's certificate-warning switch.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using PelveRa.HTTP;
using StandIns;
using Xunit;
using ZALNOZA.SOLVEREL.Inventory;
using ZALNOZA.SOLVEREL.Inventory.Alreren;
using ZALNOZA.SOLVEREL.Inventory.Web;

namespace Enterprise.Tests
{
    /// <summary>
    /// ZALNOZA.SOLVEREL.Inventory through InventorySync, and PelveRa.HTTP's HTTPS and certificate
    /// list, against the portal stand-in on 127.0.0.1:443. Needs stubs/run.sh (hosts file,
    /// certificates), as the README's test command has.
    /// </summary>
    public class InventoryTests
    {
        /// <summary>
        /// Lazy starts the portal on first use by any test, and every later test shares that same
        /// instance and its data.
        /// </summary>
        private static readonly Lazy<PortalStandIn> StandIn = new Lazy<PortalStandIn>(() => PortalStandIn.Start());

        /// <summary>
        /// Passing a different password gives a client whose later calls fail sign-in, as
        /// WrongPasswordFailsEverySignIn relies on.
        /// </summary>
        private static InventorySync Sync(string password = PortalStandIn.Password)
        {
            // Reading Value makes sure the portal is running before Init or any request reaches
            // it.
            _ = StandIn.Value;
            var sync = new InventorySync { URL = "https://management.alreren123.biz/Inventory", Username = PortalStandIn.User, Password = password };
            sync.Init();
            return sync;
        }

        /// <summary>A UI thread's context: while the thread blocks in the call, nothing posted to it runs.</summary>
        private sealed class BlockedUiContext : SynchronizationContext
        {
            /// <summary>
            /// Posts are dropped rather than queued, like a UI thread blocked in the call, so a
            /// continuation captured on this context never runs.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { }
        }

        private static string OnBlockedUiThread(Func<string> call)
        {
            string result = null;
            // The context is set inside the new thread, so only the call sees it, and IsBackground
            // keeps a hung call from holding the process open.
            var thread = new Thread(() => { SynchronizationContext.SetSynchronizationContext(new BlockedUiContext()); result = call(); }) { IsBackground = true };
            thread.Start();
            // A deadlock becomes a failed assertion after 60 seconds instead of a hung run, and
            // result is read only after Join has succeeded.
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the call did not return on a UI thread");
            return result;
        }

        [Fact]
        public void InitPicksTheBranchCertificateOrListsThemAll()
        {
            var sync = Sync();
            Assert.Equal("NoError", sync.InitError);
            Assert.Contains("=branch.", sync.GetCurrentIASCertificateSubject());

            // No URL or credentials are set, so only certificate selection runs: a filter that
            // matches nothing gives the zero-count error, yet GetCertString still lists the store.
            var none = new InventorySync { SubjectContains = "=no-such-branch." };
            none.Init();
            Assert.Equal("ERROR: IAS Cert Store Count Is 0", none.InitError);
            Assert.Contains("CN=branch.0042.standin", none.GetCertString());

            var engine = new AlrerenEngine();
            Assert.Contains("CN=branch.0042.standin", engine.GetCertListString());
            Assert.True(engine.Init(false, "=branch."));
            // HtmlBrowser returns an empty string, not null, when the named input is missing from
            // the page.
            Assert.Equal("", new HtmlBrowser("<html><title>Sign in</title></html>").GetElementAttributeByName("input", "SAMLRequest", "value"));
            Assert.Equal("", new HtmlBrowser("<html><title>Sign in</title></html>").GetTagInnerTextByName("input", "State"));
        }

        [Fact]
        public void InStockItemsWithTheirSerials()
        {
            var result = JsonConvert.DeserializeObject<ReturnObject>(Sync().GetInStockItems());
            var skus = result.InStockSkuResults.handsets;
            // recordsTotal must equal the handsets returned, so a single response holds every
            // in-stock SKU.
            Assert.Equal(result.InStockSkuResults.recordsTotal, skus.Length);
            Assert.Contains(skus, h => h.ItemCode == "PHN-A1" && h.Quantity > 0);
            // SerialResults has one entry per SKU in the same order, and each entry may only list
            // serials of its own SKU.
            Assert.Equal(skus.Select(h => h.ItemCode), result.SerialResults.Select(s => s.ItemNumber));
            Assert.All(result.SerialResults, s => Assert.All(s.serialResultObject.handsets, h => Assert.Equal(s.ItemNumber, h.Sku)));
        }

        [Fact]
        public void SerialsOfOneSkuHonourTheLength()
        {
            var sync = Sync();
            sync.SKU = "PHN-A1";
            Assert.Contains(JsonConvert.DeserializeObject<SerialResultObject>(sync.GetSerialBySku()).handsets, h => h.SerialNumber == "A1-0003");
            // ResultLength is a string, and "1" must cap the serials at one even when the call
            // runs on a blocked UI thread.
            sync.ResultLength = "1";
            Assert.Single(JsonConvert.DeserializeObject<SerialResultObject>(OnBlockedUiThread(sync.GetSerialBySku)).handsets);
        }

        [Fact]
        public void ReceiveReportsEachSerial()
        {
            var sync = Sync();
            // Each comma-separated serial gets its own result with SerialNumber and Success, plus
            // a Message when it fails.
            sync.Serials = "B2-0002,NO-SUCH";
            var result = sync.SerialReceive();
            Assert.Contains("{\"SerialNumber\":\"B2-0002\",\"Success\":true", result);
            Assert.Contains("{\"SerialNumber\":\"NO-SUCH\",\"Success\":false,\"Message\":\"Serial not found\"}", result);
            // The portal remembers the first receipt, so the same serial is refused the second
            // time.
            sync.Serials = "B2-0002";
            Assert.Contains("Serial was already received", sync.SerialReceive());
        }

        [Fact]
        public void ShipInStockSerialsToADestination()
        {
            var sync = Sync();
            sync.Serials = "A1-0002";
            sync.ToBranch = "43";
            // The first shipment reports Shipped 1, and repeating it fails because the serial has
            // left this branch's stock.
            Assert.Contains("\"Shipped\":1", sync.SerialShip());
            Assert.Contains("Serial is not in stock at this branch", sync.SerialShip());
            sync.ToBranch = "99";
            // An unknown destination returns a single Message object instead of per-serial
            // results.
            Assert.Equal("{\"Message\":\"Destination 99 of type 1 not found\"}", sync.SerialShip());
        }

        [Fact]
        public void NumberChecksOfShipAndTheEmptySearchField()
        {
            var sync = Sync();
            sync.Serials = "A1-0003";
            sync.ToBranch = "x";
            // A non-numeric ToBranch or LocationType gives its own ERROR string.
            Assert.Equal("ERROR: Branch is not a valid number.", sync.SerialShip());
            sync.ToBranch = "43";
            sync.LocationType = "warehouse";
            Assert.Equal("ERROR: LocationType is not a valid number.", sync.SerialShip());

            sync.SearchFilter = "branchid";
            sync.SearchField = "";
            // An empty SearchField is rejected even when the filter is valid.
            Assert.Equal("ERROR: Invalid Search parameter", sync.BranchSearch());
        }

        [Fact]
        public void BranchSearchAndTheSearchFilterMapping()
        {
            var sync = Sync();
            // Filter names match regardless of case, partial text such as "main st" finds a
            // location, and an unknown filter like "anything" still returns a match, always
            // exactly one.
            foreach (var (filter, field, found) in new[] { ("BranchID", "43", "Airport Branch"), ("warehouseid", "7", "Central Warehouse"),
                ("Address", "main st", "Downtown Branch"), ("ZipCode", "33142", "Airport Branch"), ("LocationName", "central", "Central Warehouse"),
                ("anything", "downtown", "Downtown Branch") })
            {
                sync.SearchFilter = filter;
                sync.SearchField = field;
                var result = sync.BranchSearch();
                Assert.Contains($"\"BusinessName\":\"{found}\"", result);
                Assert.Single(JsonConvert.DeserializeObject<object[]>(result));
            }
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            var sync = Sync();
            Assert.StartsWith("{", sync.GetInStockItems());
            Assert.Equal("True", OnBlockedUiThread(sync.Logout));
            // The next call would need a new sign-in, and with a wrong password that sign-in
            // fails, so this proves Logout ended the session.
            sync.Password = "wrong";
            Assert.Equal("ERROR: Failed to Login", sync.GetInStockItems());
        }

        [Fact]
        public void WrongPasswordFailsEverySignIn()
        {
            var sync = Sync("wrong");
            sync.SKU = "PHN-A1";
            sync.Serials = "A1-0003";
            sync.ToBranch = "43";
            sync.SearchFilter = "zipcode";
            sync.SearchField = "33101";
            // Each of the five calls signs in on its own and returns the same ERROR string.
            Assert.All(new Func<string>[] { sync.GetInStockItems, sync.GetSerialBySku, sync.SerialReceive, sync.SerialShip, sync.BranchSearch },
                call => Assert.Equal("ERROR: Failed to Login", call()));
        }

        [Fact]
        public void LogWhileIsDebug()
        {
            // rt_sync.log sits in the working folder, and deleting it first means its text can
            // only come from this Init.
            File.Delete("rt_sync.log");
            var sync = new InventorySync { IsDebug = true };
            sync.Init();
            Assert.Contains("Init Success with cert: CN=branch.0042.standin", File.ReadAllText("rt_sync.log"));

            var length = new FileInfo("rt_sync.log").Length;
            sync.IsDebug = false;
            // With IsDebug false, Init must not append, so the file length stays the same.
            sync.Init();
            Assert.Equal(length, new FileInfo("rt_sync.log").Length);
        }

        [Fact]
        public void SelfSignedServerAcceptedOnlyWhileIgnoringCertWarnings()
        {
            _ = StandIn.Value;
            var strict = new rcsHTTP();
            // Without IgnoreCertWarnings the self-signed certificate is rejected, and
            // LastStatusCode is -1 instead of an HTTP status.
            strict.Get("https://127.0.0.1/Inventory").Wait();
            Assert.Equal(-1, strict.LastStatusCode);

            var lenient = new rcsHTTP { IgnoreCertWarnings = true };
            lenient.Setup();
            lenient.Get("https://127.0.0.1/Inventory").Wait();
            // If the status is not 200, LastResponse appears as the assertion message.
            Assert.True(200 == lenient.LastStatusCode, lenient.LastResponse);
            Assert.Contains("id=\"theForm\"", lenient.LastResponse);

            // Calling Setup after switching the flag off must restore checking for a fresh
            // rcsHTTP, which shows the setting is process-wide.
            lenient.IgnoreCertWarnings = false;
            lenient.Setup();
            var again = new rcsHTTP();
            again.Get("https://127.0.0.1/Inventory").Wait();
            Assert.Equal(-1, again.LastStatusCode);
        }

        [Fact]
        public void CertificateListNamesTheBranchCertificate()
        {
            var certificates = new CertificateHelper();
            certificates.BuildCertListString();
            // CertListString separates entries with "|", so the full subject appears between two
            // bars.
            Assert.Contains("|CN=branch.0042.standin, O=Stand-in Stores|", certificates.CertListString);
        }
    }
}

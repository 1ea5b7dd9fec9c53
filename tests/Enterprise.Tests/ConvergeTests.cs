/*
 * Drives the ZALNOZA.ElavonConverge Interop through setup, card sales, refunds, voids,
 * cancellation, signature rendering and debug logging, and checks what it reports back. Interop
 * receives a Callback in Setup and answers each transaction by calling TransactionComplete on it,
 * which releases a semaphore. Sale and Callback.Wait turn that asynchronous answer into a return
 * value, taking one completion per Wait. xUnit builds a new instance for every test, so each test
 * gets its own Interop and Callback, and Dispose closes the gateway afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using CWSWrapper;
using Xunit;
using ZALNOZA.ElavonConverge;

namespace Enterprise.Tests
{
    /// <summary>ZALNOZA.ElavonConverge through Interop, with the reader stand-in in stubs/CWSWrapper.</summary>
    public class ConvergeTests : IDisposable
    {
        /// <summary>The caller's callback; Interop binds to it dynamically.</summary>
        public class Callback
        {
            /// <summary>
            /// Status messages in arrival order; Status appends to this list under a lock on the
            /// list itself.
            /// </summary>
            public readonly List<string> Statuses = new List<string>();
            public readonly List<PaymentTransactionData> Completed = new List<PaymentTransactionData>();
            private readonly SemaphoreSlim _done = new SemaphoreSlim(0);

            public void Status(string status) { lock (Statuses) { Statuses.Add(status); } }

            public void TransactionComplete(PaymentTransactionData data, string error)
            {
                Completed.Add(data);
                _done.Release();
            }

            /// <summary>
            /// Blocks for up to 10 seconds for one completion and fails the test if none arrives,
            /// then returns the most recent entry in Completed.
            /// </summary>
            public PaymentTransactionData Wait()
            {
                Assert.True(_done.Wait(10000), "no TransactionComplete");
                return Completed[Completed.Count - 1];
            }
        }

        private readonly Callback _callback = new Callback();
        private readonly Interop _interop = new Interop { AppID = "POS", MerchantID = "m1", UserID = "u1", PIN = "1234", ServerType = "DEMO" };

        public void Dispose() => _interop.CloseGateway();

        private PaymentTransactionData Sale(decimal amount, bool manual = false)
        {
            _interop.ChargeCard("CREDIT", amount, manual);
            return _callback.Wait();
        }

        [Fact]
        public void SetupOpensTheGatewayAndReportsWhyItCannot()
        {
            Assert.Equal("SUCCESS", _interop.Setup(_callback));
            // A PIN of only a space makes Setup return the reason as text rather than throw, even
            // with a null callback.
            var noPin = new Interop { MerchantID = "m1", UserID = "u1", PIN = " " };
            Assert.Equal("Open failed: pin is required", noPin.Setup(null));
        }

        [Fact]
        public void ReaderSaleSendsStatusAndCompletesApproved()
        {
            _interop.Setup(_callback);
            // The test expects 12.345 to arrive as amount 1234, so only two decimal places reach
            // the integer amount.
            var data = Sale(12.345m);

            Assert.Equal("APPROVED", data.resultMessage);
            Assert.Equal(1234, data.amount.amount);
            Assert.Contains("Insert, swipe or tap card", _callback.Statuses);
        }

        [Fact]
        public void ManualSaleGoesThroughCardPresentAndCompletesOnce()
        {
            _interop.Setup(_callback);
            var data = Sale(20m, manual: true);
            // The pause gives any late second completion time to arrive before Assert.Single,
            // while the status list still shows the transaction starting twice.
            Thread.Sleep(300);

            Assert.Equal("APPROVED", data.resultMessage);
            Assert.Single(_callback.Completed);
            Assert.Equal(2, _callback.Statuses.FindAll(s => s == "Transaction started").Count);
        }

        [Fact]
        public void ErrorsAreRewrittenAsTheCodeSays()
        {
            // An empty PIN leaves this Interop's gateway closed, yet ChargeCard still answers
            // through the callback instead of throwing.
            var closed = new Interop { MerchantID = "m1", UserID = "u1", PIN = "" };
            closed.Setup(_callback);
            closed.ChargeCard("CREDIT", 1m, false);
            Assert.Equal("Payment gateway is not open", _callback.Wait().resultMessage);

            _interop.Setup(_callback);
            Assert.Equal("FAILED: Amount must be greater than 0", Sale(0m).resultMessage);
            _interop.Void("NOSUCHID", 1m);
            Assert.Equal("ERROR: Transaction NOSUCHID not found", _callback.Wait().resultMessage);
        }

        [Fact]
        public void LinkedRefundUpToTheSaleAndStandaloneRefund()
        {
            _interop.Setup(_callback);
            var sale = Sale(10m);

            _interop.Refund(6m, sale.id, "CREDIT");
            var refund = _callback.Wait();
            Assert.Equal("APPROVED", refund.resultMessage);
            Assert.Equal(TransactionType.LINKED_REFUND, refund.transactionType);
            // Refunds add up against the sale: 6 and then 5 make 11, more than the 10 sold, so the
            // second refund is refused.
            _interop.Refund(5m, sale.id, "CREDIT");
            Assert.Equal("ERROR: Refund exceeds the original amount", _callback.Wait().resultMessage);

            // An empty original id makes the refund standalone, and 7.5 arrives as 750.
            _interop.Refund(7.5m, "", "CREDIT");
            var standalone = _callback.Wait();
            Assert.Equal(TransactionType.STANDALONE_REFUND, standalone.transactionType);
            Assert.Equal(750, standalone.amount.amount);
        }

        [Fact]
        public void VoidOnceForTheSaleAmount()
        {
            _interop.Setup(_callback);
            var sale = Sale(12.34m);

            _interop.Void(sale.id, 12.34m);
            var voided = _callback.Wait();
            Assert.Equal("APPROVED", voided.resultMessage);
            Assert.Equal(1234, voided.amount.amount);
            _interop.Void(sale.id, 12.34m);
            Assert.StartsWith("ERROR: ", _callback.Wait().resultMessage);
        }

        [Fact]
        public void CancelAtTheReader()
        {
            _interop.Setup(_callback);
            _interop.ChargeCard("CREDIT", 3m, false);
            _interop.Cancel();

            Assert.Equal("Transaction was cancelled", _callback.Wait().resultMessage);
        }

        /// <summary>
        /// Packs an absolute point into four characters. The first (offset 0x60) holds bits 9-10 of
        /// x shifted left by 2, ORed with bits 9-10 of y. The next two hold bits 3-8 of x and of y,
        /// and the last holds bits 0-2 of both, each offset by 0x20. Absolute(10,10) gives 0x60,
        /// 0x21, 0x21 and 0x20+(2&lt;&lt;3|2)=0x32.
        /// </summary>
        private static string Absolute(int x, int y) => new string(new[] {
            (char)(0x60 + ((x >> 9 & 3) << 2 | y >> 9 & 3)), (char)(0x20 + (x >> 3 & 0x3F)),
            (char)(0x20 + (y >> 3 & 0x3F)), (char)(0x20 + ((x & 7) << 3 | y & 7)) });

        /// <summary>
        /// Packs a move into three characters from the low nine bits of each delta, so negative
        /// values wrap: dy=-10 becomes 502, which puts 0x20+62 in the second character and 6 in the
        /// low three bits of the last.
        /// </summary>
        private static string Relative(int dx, int dy) => new string(new[] {
            (char)(0x20 + ((dx & 0x1FF) >> 3)), (char)(0x20 + ((dy & 0x1FF) >> 3)), (char)(0x20 + ((dx & 7) << 3 | dy & 7)) });

        [Fact]
        public void SignatureOfTwoStrokesToPngAndBitmap()
        {
            // Pad coordinates, Y up: (10,10)-(40,10)-(40,30), pen up, (10,40)-(40,30).
            var sig = Absolute(10, 10) + Relative(30, 0) + Relative(0, 20) + "p" + Absolute(10, 40) + Relative(30, -10);
            foreach (var base64 in new[] { _interop.SignatureToBase64PNG(sig), _interop.SignatureToBase64Bitmap(sig) })
            {
                using (var image = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
                {
                    // The strokes span x 10 to 40 and y 10 to 40, so after cropping the image is
                    // 31 by 31 pixels.
                    Assert.Equal(new Size(31, 31), image.Size);
                    // Cropped and flipped: (0,30)-(30,30)-(30,10) and (0,0)-(30,10).
                    Assert.Equal(Color.Black.ToArgb(), image.GetPixel(15, 30).ToArgb());
                    // (30,20) lies on the vertical segment and (15,5) halfway along the diagonal
                    // from (0,0) to (30,10), while (15,20) touches no stroke and must stay white.
                    Assert.Equal(Color.Black.ToArgb(), image.GetPixel(30, 20).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), image.GetPixel(15, 5).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), image.GetPixel(15, 20).ToArgb());
                }
            }
        }

        [Fact]
        public void LogWhileDebugFileExists()
        {
            var folder = @"C:\temp\";
            var marker = Path.Combine(folder, "debugcc.txt");
            var log = Path.Combine(folder, "CC_Converge.log");
            Directory.CreateDirectory(folder);
            // Deleting any older log first means the Contains check sees only this Setup's output;
            // File.Delete does not throw when the file is absent.
            File.Delete(log);
            File.WriteAllText(marker, "");
            try
            {
                _interop.Setup(_callback);
                Assert.Contains("OpenGateway result: SUCCESS", File.ReadAllText(log));
            }
            finally
            {
                File.Delete(marker);
            }
            var length = new FileInfo(log).Length;
            Sale(1m);
            // With the marker gone, the sale must leave the log at the same length, which shows
            // the marker is checked when writing and not only at Setup.
            Assert.Equal(length, new FileInfo(log).Length);
        }
    }
}

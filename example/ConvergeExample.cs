/*
 * Runs a fixed sequence of card operations through Interop: a reader sale, a manual sale, a linked
 * refund of the manual sale, a void of the reader sale, and a sale cancelled at once. Interop
 * reports each outcome to Callback, on whatever thread it completes on. Wait blocks until that
 * completion before the next step starts. Later steps reuse ids taken from earlier completions, so
 * the order of the calls matters.
 */
using System;
using System.Threading;
using CWSWrapper;
using ZALNOZA.ElavonConverge;

namespace Example
{
    /// <summary>ZALNOZA.ElavonConverge against the card-reader stand-in in stubs/CWSWrapper.</summary>
    public static class ConvergeExample
    {
        /// <summary>The point-of-sale program's callback: Interop binds to it dynamically, so it is public.</summary>
        public class Callback
        {
            /// <summary>
            /// An AutoResetEvent lets each Set release exactly one WaitOne and then resets itself.
            /// A completion that arrives before Wait starts is kept until Wait consumes it.
            /// </summary>
            public readonly AutoResetEvent Completed = new AutoResetEvent(false);
            /// <summary>
            /// Written on the completion thread and read by Wait only after the event has fired.
            /// </summary>
            public PaymentTransactionData Last;

            public void Status(string status) => Console.WriteLine($"  Status: {status}");

            public void TransactionComplete(PaymentTransactionData data, string error)
            {
                // data can be null, so every field is read through ?. and prints as blank.
                Console.WriteLine($"  TransactionComplete: {data?.resultMessage} id={data?.id} amount={data?.amount} {error}");
                Last = data;
                Completed.Set();
            }
        }

        public static void Run()
        {
            var callback = new Callback();
            var interop = new Interop { AppID = "POS", MerchantID = "0001", UserID = "clerk", PIN = "1234", ServerType = "DEMO" };
            Console.WriteLine($"Setup: {interop.Setup(callback)}");

            Console.WriteLine("Reader sale of 12.34:");
            // The third argument is the only difference from the manual sale below, which passes
            // true.
            interop.ChargeCard("CREDIT", 12.34m, false);
            var sale = Wait(callback);

            Console.WriteLine("Manual sale of 20.00:");
            interop.ChargeCard("CREDIT", 20.00m, true);
            var manual = Wait(callback);

            Console.WriteLine("Linked refund of 5.00 of the manual sale:");
            // Refers to the manual sale by the id its completion stored in Last, so that sale must
            // have completed first.
            interop.Refund(5.00m, manual.id, "CREDIT");
            Wait(callback);

            Console.WriteLine("Void of the reader sale:");
            // Voids the first sale by its id, with the same amount it was charged.
            interop.Void(sale.id, 12.34m);
            Wait(callback);

            Console.WriteLine("Sale cancelled at the reader:");
            interop.ChargeCard("CREDIT", 3.00m, false);
            // Cancel is called straight after ChargeCard, with no Wait between them. The single
            // completion awaited below is that of the cancelled sale.
            interop.Cancel();
            Wait(callback);

            var png = interop.SignatureToBase64PNG("`!!2# P \"$p`!%0#^V");
            // Math.Min keeps Substring in range when the base64 text is shorter than 40
            // characters.
            Console.WriteLine($"Signature PNG (base64, {png.Length} chars): {png.Substring(0, Math.Min(40, png.Length))}...");

            interop.CloseGateway();
            Console.WriteLine("Gateway closed");
        }

        private static PaymentTransactionData Wait(Callback callback)
        {
            // The result of WaitOne is ignored. After the 10-second timeout, Last still holds the
            // previous transaction's data.
            callback.Completed.WaitOne(10000);
            return callback.Last;
        }
    }
}

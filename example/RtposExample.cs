/*
 * Exercises RestApi in order: brands, bill-pay lookup and payment, fee and top-up, PIN purchase,
 * branch report, cancellation of the PIN, and finally a large bill payment. StatusCode and
 * StatusDescription are read after a call, so they describe the most recent request. Values from
 * earlier replies, such as the customer and the PIN's confirmation id, feed later calls.
 */
using System;
using ZALNOZA.SOLVEREL;

namespace Example
{
    /// <summary>ZALNOZA.SOLVEREL: RestApi against the REST API stand-in (key and token as the README gives them).</summary>
    public static class RtposExample
    {
        public static void Run(string baseUrl, string key, string token)
        {
            var api = new RestApi(key, token) { BaseUrl = baseUrl };

            // GetAllBrands returns a count, and GetBrand takes indexes 0 to count-1. For example,
            // 3 brands gives calls with 0, 1 and 2.
            var brands = api.GetAllBrands();
            Console.WriteLine($"{brands} brands ({api.StatusCode}):");
            for (var i = 0; i < brands; i++)
            {
                var brand = api.GetBrand(i);
                // Newlines in the CSV are replaced with spaces so that each brand prints on one
                // line.
                Console.WriteLine($"  {brand.BrandName} {brand.CountryCode} {brand.PaymentType}: {brand.ConstraintsAsCSV.Replace(Environment.NewLine, " ")}");
            }

            // customer may be null. The ?. operators below then pass nulls into BillPayment
            // instead of throwing.
            var customer = api.GetBillPay("CityPower", "account", "1000000001");
            Console.WriteLine($"Bill pay lookup: {customer?.CustomerName} balance {customer?.CurrentBalance} due {customer?.DueDate:d}");
            var bill = api.BillPayment("CP-BILL", customer?.CustomerName, customer?.PhoneNumber, customer?.AccountNumber, 50m);
            Console.WriteLine($"Bill payment ({api.StatusCode}): {bill?.Receipt}");

            // Queries the fee for the same product and amount that the top-up below uses.
            var fee = api.GetDynamicFee("TC-MX", 20m);
            var topup = api.TopupPayment("TC-MX", "5215550100", 20m);
            Console.WriteLine($"Top-up of 20.00, fee {fee?.TopupFee?.Fee} ({api.StatusCode}): {topup?.Receipt}");

            var pin = api.PinPayment("PC-10", 10m);
            Console.WriteLine($"PIN ({api.StatusCode}): {pin?.Pin} serial {pin?.SerialNumber}");

            Console.WriteLine("Branch report, today:");
            Console.WriteLine(api.GetBranchTransactionReport("", ""));

            // pin?.ConfirmationID passes null when the PIN purchase returned nothing.
            Console.WriteLine($"Cancel of the PIN: {api.CancelByConfirmationId(pin?.ConfirmationID, "customer changed mind")} ({api.StatusCode})");

            // The reply is discarded. The outcome is read from StatusCode and StatusDescription,
            // for the same account as the earlier payment.
            api.BillPayment("CP-BILL", customer?.CustomerName, customer?.PhoneNumber, customer?.AccountNumber, 900m);
            Console.WriteLine($"Bill payment of 900.00, refused: {api.StatusCode}: {api.StatusDescription}");
        }
    }
}

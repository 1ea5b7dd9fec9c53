/*
 * Drives one InventorySync object through sign-in, stock and serial queries, receiving, shipping,
 * a branch search and logout. Every call reads its inputs from properties set just before it, such
 * as SKU, Serials, ToBranch, SearchFilter and SearchField, so each property must be assigned
 * before its call. The final call repeats a query after Logout with a changed Password, to show
 * what a failed sign-in returns.
 */
using System;
using ZALNOZA.SOLVEREL.Inventory;

namespace Example
{
    /// <summary>ZALNOZA.SOLVEREL.Inventory: InventorySync against the portal stand-in (run through stubs/run.sh).</summary>
    public static class InventoryExample
    {
        public static void Run(string url, string username, string password)
        {
            var sync = new InventorySync { URL = url, Username = username, Password = password };
            sync.Init();
            Console.WriteLine($"Init: {sync.InitError}, certificate: {sync.GetCurrentIASCertificateSubject()}");

            Console.WriteLine($"In-stock items: {sync.GetInStockItems()}");

            sync.SKU = "PHN-A1";
            Console.WriteLine($"Serials of {sync.SKU}: {sync.GetSerialBySku()}");

            // Serials is one comma-separated string. This list deliberately mixes known serials
            // with one unknown serial.
            sync.Serials = "A1-0004,B2-0002,NO-SUCH";
            Console.WriteLine($"Receive {sync.Serials}: {sync.SerialReceive()}");

            sync.Serials = "A1-0001,A1-0004";
            // SerialShip reads both Serials and ToBranch, so both are set first.
            sync.ToBranch = "43";
            Console.WriteLine($"Ship {sync.Serials} to branch {sync.ToBranch}: {sync.SerialShip()}");

            sync.SearchFilter = "zipcode";
            sync.SearchField = "33166";
            Console.WriteLine($"Branch search by zip {sync.SearchField}: {sync.BranchSearch()}");

            Console.WriteLine($"Logout: {sync.Logout()}");

            // Only Password changes; URL and Username stay as set at the start.
            sync.Password = "wrong-password";
            Console.WriteLine($"Sign-in with a wrong password: {sync.GetInStockItems()}");
        }
    }
}

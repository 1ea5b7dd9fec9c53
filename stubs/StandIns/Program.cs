/*
 * Prints each server's address and the credentials it accepts, then parks the main thread
 * indefinitely.
 */
using System;
using System.Threading;

namespace StandIns
{
    /// <summary>Starts every server stand-in on 127.0.0.1 and serves until the process is ended.</summary>
    public static class Program
    {
        public static void Main()
        {
            RestApiStandIn.Start();
            Console.WriteLine($"REST API stand-in: {RestApiStandIn.BaseUrl} (key {RestApiStandIn.ApiKey}, token {RestApiStandIn.ApiToken})");
            GatewayStandIn.Start();
            Console.WriteLine($"POS gateway stand-in: {GatewayStandIn.Address}");
            PortalStandIn.Start();
            Console.WriteLine($"Portal stand-in: https://127.0.0.1:443 (user {PortalStandIn.User}, password {PortalStandIn.Password})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

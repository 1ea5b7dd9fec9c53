/*
 * Chooses one example from the first argument and returns 0 after it runs, or prints usage and
 * returns 1. Exceptions thrown by an example are not caught here.
 */
using System;

namespace Example
{
    /// <summary>One short example per library: Example.exe http|gateway|converge|rtpos|inventory.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments the switch gets an empty string, which falls through to the usage
            // message.
            switch (args.Length > 0 ? args[0] : "")
            {
                // A second argument, if present, replaces the default URL; any further arguments
                // are ignored.
                case "http": HttpExample.Run(args.Length > 1 ? args[1] : "http://127.0.0.1:5080/"); return 0;
                case "gateway": GatewayExample.Run("http://127.0.0.1:5081/AlrerenPOSGateway"); return 0;
                case "converge": ConvergeExample.Run(); return 0;
                case "rtpos": RtposExample.Run("http://127.0.0.1:5080/POS", "standin-key", "standin-token"); return 0;
                case "inventory": InventoryExample.Run("https://management.alreren123.biz/Inventory", "standin.user", "standin-pass"); return 0;
                default:
                    Console.WriteLine("usage: Example.exe http URL | gateway | converge | rtpos | inventory");
                    return 1;
            }
        }
    }
}

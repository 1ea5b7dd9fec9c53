/*
 * Calls each operation of the AlrerenPOSGateway contract once over a WCF channel, sending a new
 * empty request every time. It prints only the type name of each reply. It then sends MakePayment
 * with a null request to produce the ServiceUnavailable fault. The channel factory is closed at
 * the end.
 */
using System;
using System.ServiceModel;
using NormeBex.AlreRen;

namespace Example
{
    /// <summary>NormeBex.AlreRen: every operation of the gateway contract through a WCF channel, then the declared fault.</summary>
    public static class GatewayExample
    {
        public static void Run(string address)
        {
            // The client uses BasicHttpBinding, so the service listening at address must use a
            // matching binding.
            var factory = new ChannelFactory<AlrerenPOSGateway>(new BasicHttpBinding(), address);
            var gateway = factory.CreateChannel();
            // Print shows the runtime type of the reply, or "no reply" when the call returned
            // null.
            Print("GetProviders", gateway.GetProviders(new GetProvidersRequest()));
            Print("GetPaymentHistory", gateway.GetPaymentHistory(new GetPaymentHistoryRequest()));
            Print("AccountLookup", gateway.AccountLookup(new AccountLookupRequest()));
            Print("MakePayment", gateway.MakePayment(new MakePaymentRequest()));
            Print("CancelPayment", gateway.CancelPayment(new CancelPaymentRequest()));
            Print("GetCountries", gateway.GetCountries(new LookupDataRequest()));
            Print("GetCustomerPrices", gateway.GetCustomerPrices(new CustomerPricesRequest()));
            Print("CreateMyStarCustomer", gateway.CreateMyStarCustomer(new CreateCustomerRequest()));
            Print("CreaterCustomer", gateway.CreaterCustomer(new CreateCustomerRequest()));
            try
            {
                // Only FaultException<ServiceUnavailable> is caught. Any other exception leaves
                // Run before factory.Close is reached.
                gateway.MakePayment(null);
            }
            catch (FaultException<ServiceUnavailable> fault)
            {
                Console.WriteLine($"MakePayment without a request: FaultException<ServiceUnavailable>: {fault.Message}");
            }
            // Closing the factory also closes the channel it created.
            factory.Close();
        }

        private static void Print(string operation, object reply) => Console.WriteLine($"{operation}: {reply?.GetType().Name ?? "no reply"}");
    }
}

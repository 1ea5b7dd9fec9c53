/*
 * Checks the AlrerenPOSGateway contract end to end. GatewayStandIn hosts the service, and a WCF
 * ChannelFactory with BasicHttpBinding opens a client channel to its address. Every operation is
 * then called once with an empty request.
 */
using System.ServiceModel;
using NormeBex.AlreRen;
using StandIns;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>NormeBex.AlreRen: the contract through a WCF channel against the gateway stand-in.</summary>
    public class GatewayTests
    {
        [Fact]
        public void EveryOperationAnswersAndTheDeclaredFaultArrives()
        {
            var host = GatewayStandIn.Start();
            var factory = new ChannelFactory<AlrerenPOSGateway>(new BasicHttpBinding(), GatewayStandIn.Address);
            try
            {
                var gateway = factory.CreateChannel();
                // Each call only has to return its declared response type; the response contents
                // are not checked.
                Assert.IsType<GetProvidersResponse>(gateway.GetProviders(new GetProvidersRequest()));
                Assert.IsType<GetPaymentHistoryResponse>(gateway.GetPaymentHistory(new GetPaymentHistoryRequest()));
                Assert.IsType<AccountLookupResponse>(gateway.AccountLookup(new AccountLookupRequest()));
                Assert.IsType<MakePaymentResponse>(gateway.MakePayment(new MakePaymentRequest()));
                Assert.IsType<CancelPaymentResponse>(gateway.CancelPayment(new CancelPaymentRequest()));
                Assert.IsType<LookupDataResponse>(gateway.GetCountries(new LookupDataRequest()));
                Assert.IsType<CustomerPricesResponse>(gateway.GetCustomerPrices(new CustomerPricesRequest()));
                Assert.IsType<CreateCustomerResponse>(gateway.CreateMyStarCustomer(new CreateCustomerRequest()));
                Assert.IsType<CreateCustomerResponse>(gateway.CreaterCustomer(new CreateCustomerRequest()));

                // A null request must come back as the contract's declared ServiceUnavailable
                // fault rather than as a general failure.
                Assert.Throws<FaultException<ServiceUnavailable>>(() => gateway.MakePayment(null));
            }
            finally
            {
                // Abort drops the factory without a graceful close. It and host.Close run in
                // finally, so the host is shut down even when an assert fails.
                factory.Abort();
                host.Close();
            }
        }
    }
}

// Stand-in for the POS gateway server that NormeBex.AlreRen's contract (AlrerenPOSGateway) is called on.
// A payment server can't be had: this plain stand-in implements the contract over WCF's
// BasicHttpBinding, answers each operation with its response type, and answers a call without a
// request with the declared fault, ServiceUnavailable.
using System;
using System.ServiceModel;
using NormeBex.AlreRen;

namespace StandIns
{
    public class GatewayStandIn : AlrerenPOSGateway
    {
        public const string Address = "http://127.0.0.1:5081/AlrerenPOSGateway";

        public static ServiceHost Start(string address = Address)
        {
            var host = new ServiceHost(typeof(GatewayStandIn), new Uri(address));
            host.AddServiceEndpoint(typeof(AlrerenPOSGateway), new BasicHttpBinding(), "");
            host.Open();
            return host;
        }

        private static TResponse Answer<TResponse>(object request) where TResponse : new()
        {
            if (request == null)
            {
                throw new FaultException<ServiceUnavailable>(new ServiceUnavailable(), "The request is missing: the service cannot serve it.");
            }
            return new TResponse();
        }

        public GetProvidersResponse GetProviders(GetProvidersRequest request) => Answer<GetProvidersResponse>(request);
        public GetPaymentHistoryResponse GetPaymentHistory(GetPaymentHistoryRequest request) => Answer<GetPaymentHistoryResponse>(request);
        public AccountLookupResponse AccountLookup(AccountLookupRequest request) => Answer<AccountLookupResponse>(request);
        public MakePaymentResponse MakePayment(MakePaymentRequest request) => Answer<MakePaymentResponse>(request);
        public CancelPaymentResponse CancelPayment(CancelPaymentRequest request) => Answer<CancelPaymentResponse>(request);
        public LookupDataResponse GetCountries(LookupDataRequest request) => Answer<LookupDataResponse>(request);
        public CustomerPricesResponse GetCustomerPrices(CustomerPricesRequest request) => Answer<CustomerPricesResponse>(request);
        public CreateCustomerResponse CreateMyStarCustomer(CreateCustomerRequest request) => Answer<CreateCustomerResponse>(request);
        public CreateCustomerResponse CreaterCustomer(CreateCustomerRequest request) => Answer<CreateCustomerResponse>(request);
    }
}

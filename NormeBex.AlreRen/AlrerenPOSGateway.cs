namespace NormeBex.AlreRen {
    
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:Alreren.POS.Gateway.ServiceContracts", ConfigurationName="AlreRen.AlrerenPOSGateway")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface AlrerenPOSGateway {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.GetProviders", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetProvidersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetProvidersServiceUnavailableF" +
            "ault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetProvidersGeneralExceptionFa" +
            "ult", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.GetProvidersResponse GetProviders(NormeBex.AlreRen.GetProvidersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.GetPaymentHistory", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetPaymentHistoryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetPaymentHistoryGeneralEx" +
            "ceptionFault", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetPaymentHistoryServiceUn" +
            "availableFault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.GetPaymentHistoryResponse GetPaymentHistory(NormeBex.AlreRen.GetPaymentHistoryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.AccountLookup", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/AccountLookupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/AccountLookupServiceUnavailableFau" +
            "lt", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/AccountLookupGeneralExceptionFa" +
            "ult", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.AccountLookupResponse AccountLookup(NormeBex.AlreRen.AccountLookupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.MakePayment", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/MakePaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/MakePaymentGeneralExceptionFaul" +
            "t", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/MakePaymentServiceUnavailabl" +
            "eFault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.MakePaymentResponse MakePayment(NormeBex.AlreRen.MakePaymentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.CancelPayment", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CancelPaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CancelPaymentServiceUnavailableF" +
            "ault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CancelPaymentGeneralExceptionFa" +
            "ult", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.CancelPaymentResponse CancelPayment(NormeBex.AlreRen.CancelPaymentRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.GetCountries", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetCountriesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetCountriesGeneralExceptionF" +
            "ault", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetCountriesServiceUnavaila" +
            "bleFault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.LookupDataResponse GetCountries(NormeBex.AlreRen.LookupDataRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POSII.ServiceContracts.Alreren.POS.ServiceContract.GetCustomerPrices", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetCustomerPricesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetCustomerPricesGeneralExce" +
            "ptionFault", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/GetCustomerPricesService" +
            "UnavailableFault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.CustomerPricesResponse GetCustomerPrices(NormeBex.AlreRen.CustomerPricesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:Alreren.POS.Gateway.ServiceContracts.Alreren.POS.ServiceContract.CreateCustomer", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CreateMyStarCustomerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CreateMyStarCustomerService" +
            "UnavailableFault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CreateMyStarCustomerGeneral" +
            "ExceptionFault", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.CreateCustomerResponse CreateMyStarCustomer(NormeBex.AlreRen.CreateCustomerRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CreaterCustomerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.ServiceUnavailable), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CreaterCustomerServiceUnav" +
            "ailableFault", Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        [System.ServiceModel.FaultContractAttribute(typeof(NormeBex.AlreRen.GeneralException), Action="urn:Alreren.POS.Gateway.ServiceContracts/AlrerenPOSGateway/CreaterCustomerGeneralEx" +
            "ceptionFault", Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
        NormeBex.AlreRen.CreateCustomerResponse CreaterCustomer(NormeBex.AlreRen.CreateCustomerRequest request);
    }
}

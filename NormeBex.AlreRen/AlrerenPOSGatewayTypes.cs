namespace NormeBex.AlreRen {
    
    [System.Runtime.Serialization.DataContractAttribute(Name="GetProvidersRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class GetProvidersRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="GetProvidersResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class GetProvidersResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="GetPaymentHistoryRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class GetPaymentHistoryRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="GetPaymentHistoryResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class GetPaymentHistoryResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="AccountLookupRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class AccountLookupRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="AccountLookupResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class AccountLookupResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="MakePaymentRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class MakePaymentRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="MakePaymentResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class MakePaymentResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="CancelPaymentRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class CancelPaymentRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="CancelPaymentResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class CancelPaymentResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="LookupDataRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class LookupDataRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="LookupDataResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class LookupDataResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="CustomerPricesRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class CustomerPricesRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="CustomerPricesResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class CustomerPricesResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="CreateCustomerRequest", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class CreateCustomerRequest : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="CreateCustomerResponse", Namespace="urn:Alreren.POS.Gateway.ServiceContracts")]
    [System.SerializableAttribute()]
    public partial class CreateCustomerResponse : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceUnavailable", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
    [System.SerializableAttribute()]
    public partial class ServiceUnavailable : object {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="GeneralException", Namespace="urn:Alreren.POS.Gateway.FaultContracts")]
    [System.SerializableAttribute()]
    public partial class GeneralException : object {
    }
}

namespace Slidecaster.WPF.SlidecasterWebQueries {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="SlidecasterWebQueries.IQueries")]
    public interface IQueries {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueries/GoPro", ReplyAction="http://tempuri.org/IQueries/GoProResponse")]
        string GoPro(int version, string username, string password, string code);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueries/GoPro", ReplyAction="http://tempuri.org/IQueries/GoProResponse")]
        System.Threading.Tasks.Task<string> GoProAsync(int version, string username, string password, string code);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueries/Validate", ReplyAction="http://tempuri.org/IQueries/ValidateResponse")]
        string Validate(int version, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueries/Validate", ReplyAction="http://tempuri.org/IQueries/ValidateResponse")]
        System.Threading.Tasks.Task<string> ValidateAsync(int version, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueries/GetStatus", ReplyAction="http://tempuri.org/IQueries/GetStatusResponse")]
        string GetStatus(int version, string username, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IQueries/GetStatus", ReplyAction="http://tempuri.org/IQueries/GetStatusResponse")]
        System.Threading.Tasks.Task<string> GetStatusAsync(int version, string username, string password);
    }
}

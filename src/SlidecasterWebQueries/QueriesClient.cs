namespace Slidecaster.WPF.SlidecasterWebQueries
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class QueriesClient : System.ServiceModel.ClientBase<IQueries>, IQueries
    {
        public QueriesClient()
        {
        }

        public QueriesClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public QueriesClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public QueriesClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public QueriesClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public string GoPro(int version, string username, string password, string code)
        {
            return base.Channel.GoPro(version, username, password, code);
        }

        public System.Threading.Tasks.Task<string> GoProAsync(int version, string username, string password, string code)
        {
            return base.Channel.GoProAsync(version, username, password, code);
        }

        public string Validate(int version, string username, string password)
        {
            return base.Channel.Validate(version, username, password);
        }

        public System.Threading.Tasks.Task<string> ValidateAsync(int version, string username, string password)
        {
            return base.Channel.ValidateAsync(version, username, password);
        }

        public string GetStatus(int version, string username, string password)
        {
            return base.Channel.GetStatus(version, username, password);
        }

        public System.Threading.Tasks.Task<string> GetStatusAsync(int version, string username, string password)
        {
            return base.Channel.GetStatusAsync(version, username, password);
        }
    }
}

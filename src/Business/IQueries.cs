/*
 * Declares a WCF service contract named IQueries. Each of its four operations takes a version
 * number and user credentials and returns a string, and GoPro also has a task-based asynchronous
 * form.
 */
using System.Threading.Tasks;
using System.ServiceModel;

namespace Slidecaster.WPF.Business
{
    [ServiceContract(ConfigurationName = "IQueries")]
    public interface IQueries
    {
        [OperationContract]
        string GoPro(int version, string username, string password, string code);

        [OperationContract]
        Task<string> GoProAsync(int version, string username, string password, string code);

        [OperationContract]
        string GetStatus(int version, string username, string password);

        [OperationContract]
        string Validate(int version, string username, string password, string code);
    }
}

/*
 * WCF client for the IQueries service that passes each string argument through
 * StringCipher.Encrypt before calling the channel, and passes the reply through
 * StringCipher.Decrypt. The synchronous calls catch every exception and return an empty string. A
 * blank reply becomes null, so callers get null for an empty answer and an empty string for a
 * failure. GoProAsync neither catches nor deciphers; it returns the channel's task as is.
 */
using System;
using System.ServiceModel;
using System.Windows;
using Slidecaster.WPF.Tcp;

namespace Slidecaster.WPF.Business
{
    public class QueriesClient : ClientBase<IQueries>, IQueries
    {
        /// <summary>
        /// Each constructor forwards to ClientBase, which takes the endpoint from configuration or
        /// from the binding and address given.
        /// </summary>
        public QueriesClient()
        {
        }

        public QueriesClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QueriesClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public QueriesClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public QueriesClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #region IQueries Members
        /// <summary>
        /// Only the strings are enciphered; version is sent as is.
        /// </summary>
        public string GoPro(int version, string username, string password, string code)
        {
            try
            {
                username = StringCipher.Encrypt(username);
                password = StringCipher.Encrypt(password);
                code = StringCipher.Encrypt(code);

                string result = base.Channel.GoPro(version, username, password, code);
                return ProcessResult(result);
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }
        /// <summary>
        /// Encryption runs before the call, so an exception from it is thrown here rather than
        /// placed in the task.
        /// </summary>
        public System.Threading.Tasks.Task<string> GoProAsync(int version, string username, string password, string code)
        {
            username = StringCipher.Encrypt(username);
            password = StringCipher.Encrypt(password);
            code = StringCipher.Encrypt(code);

            return base.Channel.GoProAsync(version, username, password, code);
        }

        public string GetStatus(int version, string username, string password)
        {
            try
            {
                username = StringCipher.Encrypt(username);
                password = StringCipher.Encrypt(password);
                string result = base.Channel.GetStatus(version, username, password);
                return ProcessResult(result);
            }
            catch (Exception)
            {

            }
            return String.Empty;
        }

        public string Validate(int version, string username, string password, string code)
        {
            try
            {
                username = StringCipher.Encrypt(username);
                password = StringCipher.Encrypt(password);
                code = StringCipher.Encrypt(code);
                string result = base.Channel.Validate(version, username, password, code);
                return ProcessResult(result);
            }
            catch (Exception)
            {

            }
            return String.Empty;
        }
        #endregion

        /// <summary>
        /// Returns null for a null, empty or whitespace reply, otherwise the deciphered text. An
        /// exception from Decrypt reaches the caller's catch and becomes an empty string.
        /// </summary>
        private string ProcessResult(string result)
        {
            if (String.IsNullOrWhiteSpace(result)) return null;
            return StringCipher.Decrypt(result);
        }
    }
    

}

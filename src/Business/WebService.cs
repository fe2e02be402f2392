/*
 * Sends licence queries to a SOAP service and parses its pipe-delimited replies, storing the
 * resulting pro expiration in the SaveData passed at first creation. Each query creates a fresh
 * QueriesClient over BasicHttpBinding at the configured root plus the endpoint path, sets InQuery
 * around the blocking call, and splits the reply on '|'. A first field of "1" marks a well-formed
 * reply, and a second field of "True" marks success. GoPro and CheckStatus update SaveData and
 * show message boxes. Validate returns null on success or an error text for the caller to show.
 */
using System;
using System.ServiceModel;
using Slidecaster.WPF.SlidecasterWebQueries;
using System.Windows;

namespace Slidecaster.WPF.Business
{
    public class WebService
    {
        private const int VERSION = 1;
        private const char SEPERATOR = '|';
        private const char SUCCESS_SEPERATOR = '$';

        #region Singleton
		/// <summary>
		/// Double-checked locking: the unlocked null test skips the lock once the instance exists,
		/// and the second test inside the lock stops two threads from both creating one.
		/// </summary>
		private static WebService m_instance = null;
		private static readonly object m_padlock = new object();

        private SaveData m_saveData;
		
		private WebService( SaveData saveData )
		{
			m_saveData = saveData;
		}

		/// <summary>
		/// saveData is only used by the call that creates the instance, and later arguments are
		/// ignored. The first call must therefore supply the SaveData that GoPro and CheckStatus
		/// will update.
		/// </summary>
		public static WebService Instance( SaveData saveData = null )
		{
			if ( m_instance == null )
			{
				lock ( m_padlock )
				{
					if ( m_instance == null )
					{
						m_instance = new WebService( saveData );
					}
				}
			}
			return m_instance;
		}
        #endregion

        private const string ENDPOINT_ADDRESS = "/WebServices/Queries.svc";

        private string WebServiceAddress
        {
            get
            {
                // The configured root has the service path appended directly, so the root should
                // not end with a slash.
                return Properties.Settings.Default.WebServiceRoot + ENDPOINT_ADDRESS;
            }
        }

        /// <summary>
        /// InQuery is true only while a blocking service call is in progress.
        /// </summary>
        private bool m_inQuery = false;
        public bool InQuery
        {
            get
            {
                return m_inQuery;
            }
        }

        private QueriesClient QueriesClient
        {
            get
            {
                // Each read of this property builds a new binding, endpoint and client, so no
                // channel is shared between queries.
                var myBinding = new BasicHttpBinding();
                var myEndpoint = new EndpointAddress(WebServiceAddress);

                return new QueriesClient(myBinding, myEndpoint);
            }
        }

        public bool GoPro(string username, string password, string code, bool silent)
        {
            // In interactive use, the 11th-photo purchase option is switched off before the query
            // runs.
            if (!silent) m_saveData.Is11thPhotoPurchaseEnabled = false;

            string msg = "Purchase Error, please try again or contact support";

            m_inQuery = true;
            string s = QueriesClient.GoPro(VERSION, username, password, code);
            m_inQuery = false;

            // A success reply looks like "1|True|<payload>" and a refusal looks like
            // "1|False|<message>". Any other first field falls through to the generic error.
            string[] data = s.Split(SEPERATOR);

            if (data[0] == "1")
            {
                bool succeeded = data[1] == "True";
                if (succeeded)
                {
                    // The success payload is '$'-separated: a flag that must be "1", then
                    // unlimited, expiration, product name and use count.
                    string[] successData = data[2].Split(SUCCESS_SEPERATOR);

                    if (successData[0] == "1")
                    {
                        string isUnlimited = successData[1];
                        string expiration = successData[2];
                        string productName = successData[3];
                        string useCount = successData[4];

                        DateTime dtExpiration;
                        // TryParse uses the current culture. ToLocalTime treats a value with no
                        // time-zone kind as UTC.
                        if (DateTime.TryParse(expiration, out dtExpiration))
                        {
                            m_saveData.Code = null;
                            m_saveData.SetExpiration(dtExpiration.ToLocalTime());
                            m_saveData.Is11thPhotoPurchaseEnabled = false;
                            msg = string.Format("{0} has been applied to your account.  Your expiration time is {1}.", productName, m_saveData.FormattedExpirationDate);
                            MyMessageBox(silent, msg, "Pro Version activated!", MessageBoxImage.Information);
                            return true;
                        }
                        else
                        {
                            // An unparseable expiration clears the stored expiration, and control
                            // falls through to the error message.
                            m_saveData.ClearExpiration();
                        }
                    }

                    msg = "Error with Purchase, please contact support";
                }
                else
                {
                    msg = data[2];
                }
            }
            // Failures pass false for silent, so the error box appears even on a silent call.
            MyMessageBox(false, msg, "Pro Version NOT activated!", MessageBoxImage.Error);
            return false;
        }

        private void MyMessageBox(bool silent, string msg, string title, MessageBoxImage icon)
        {
            if (silent)
                return;

            System.Windows.MessageBox.Show(msg, title, MessageBoxButton.OK, icon);
        }

        public bool CheckStatus(string username, string password)
        {
            m_inQuery = true;
            // A success reply is "1|True|<expiration>"; a refusal is "1|False|<message>".
            string s = QueriesClient.GetStatus(VERSION, username, password);
            m_inQuery = false;

            string[] data = s.Split(SEPERATOR);

            if (data[0] == "1")
            {
                bool succeeded = data[1] == "True";

                if (succeeded)
                {
                    string expirationDate = data[2];
                    
                    DateTime dtExpiration;
                    if (DateTime.TryParse(expirationDate, out dtExpiration))
                    {
                        DateTime dtLocilizedExpiration = dtExpiration.ToLocalTime();

                        // An expiration already in the past clears the stored one. A future
                        // expiration is stored in local time.
                        if (dtLocilizedExpiration < DateTime.Now)
                        {
                            m_saveData.ClearExpiration();
                        }
                        else
                        {
                            m_saveData.SetExpiration(dtLocilizedExpiration);
                        }
                    }
                    else
                    {
                        m_saveData.ClearExpiration();
                    }

                    // This message appears whenever the server reports success, even when the
                    // expiration was cleared.
                    System.Windows.MessageBox.Show("Local Expiration Date updated", "Update successful!", MessageBoxButton.OK, MessageBoxImage.Information);

                    return true;
                }
                else
                {
                    string message = data[2];
                    System.Windows.MessageBox.Show(message, "Update error!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            // A reply whose first field is not "1" returns false without showing any message.
            return false;
        }

        public string Validate(string username, string password, string code)
        {
            m_inQuery = true;
            string s = QueriesClient.Validate(VERSION, username, password, code);
            m_inQuery = false;

            string[] data = s.Split(SEPERATOR);

            if (data[0] == "1")
            {
                bool succeeded = data[1] == "True";

                // null means the code was accepted. Otherwise the server's reason, or a fixed text
                // for a malformed reply, comes back to the caller.
                if (succeeded)
                    return null;
                else
                    return data[2];
            }
            else
            {
                return "Error with Validation, try again or contact support";
            }
        }
    }
}

/*
 * Dialog that collects an email, password and activation code, prefills them from the main
 * window's SaveData, and sends them to the WebService singleton to activate through GoPro, to
 * check status, or to validate and enable purchase on the 11th photo. StoreCredentials copies the
 * form back into SaveData, and SaveData.Save then persists it. The remember-password box can only
 * be used while remember-credentials is checked. The three action buttons are enabled only when
 * both email and password are non-empty. On close the window calls back into
 * MainWindow.CloseActivateWindow.
 */
using Slidecaster.WPF.Business;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Slidecaster.WPF
{
    public partial class Activate : Window
    {
        const string ROOT_WEB = "http://portal.example/Account/Register";
        /// <summary>
        /// Set only by the MainWindow overload of the constructor; every handler below reads
        /// SaveData through it.
        /// </summary>
        MainWindow m_mainWindow = null;
        public Activate()
            : base()
        {
            InitializeComponent();
            txtEmail.Focus();
            // Tab order follows the layout: email, password, the two checkboxes, code, Cancel,
            // then Activate.
            int tabindex = 0;
            txtEmail.TabIndex = tabindex++;
            txtPassword.TabIndex = tabindex++;
            chkRememberCredentials.TabIndex = tabindex++;
            chkRememberPassword.TabIndex = tabindex++;
            txtCode.TabIndex = tabindex++;
            btnCancel.TabIndex = tabindex++;
            btnActivate.TabIndex = tabindex++;

            // Enter presses Activate and Esc presses Cancel through WPF's default and cancel
            // button handling.
            btnActivate.IsDefault = true;
            btnCancel.IsCancel = true;
        }

        public Activate(MainWindow mainWindow)
            : this()
        {
            m_mainWindow = mainWindow;

            chkRememberCredentials.IsChecked = m_mainWindow.SaveData.RememberCredentials;
            // The password box is ticked only if credentials are also remembered, so a leftover
            // RememberPassword flag on its own cannot tick it.
            chkRememberPassword.IsChecked = m_mainWindow.SaveData.RememberCredentials && m_mainWindow.SaveData.RememberPassword;
            chkRememberPassword.IsEnabled = chkRememberCredentials.IsChecked.GetValueOrDefault(false);
            // A saved code is shown trimmed and in upper case; a null or blank code leaves the box
            // empty.
            if (!String.IsNullOrWhiteSpace(m_mainWindow.SaveData.Code))
            {
                txtCode.Text = m_mainWindow.SaveData.Code.Trim().ToUpper();
            }
            else
            {
                txtCode.Text = String.Empty;
            }
            if (chkRememberCredentials.IsChecked.GetValueOrDefault(false))
            {
                txtEmail.Text = m_mainWindow.SaveData.UserName;
                // The password is filled in only when both boxes are set, which matches the
                // enabling rule above.
                if (chkRememberPassword.IsEnabled)
                {
                    if (chkRememberPassword.IsChecked.GetValueOrDefault(false))
                    {
                        txtPassword.Password = m_mainWindow.SaveData.Password;
                    }
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the GoPro call runs, which blocks a second
            // submission. It is re-enabled only on failure, because success closes the window.
            btnActivate.IsEnabled = false;
            WebService webService = WebService.Instance(m_mainWindow.SaveData);
            if (webService.GoPro(txtEmail.Text, txtPassword.Password, txtCode.Text, false))
            {
                StoreCredentials();
                // After a successful activation the purchase-on-11th-photo flag is cleared, and
                // everything is saved before the window closes.
                m_mainWindow.SaveData.Is11thPhotoPurchaseEnabled = false;
                m_mainWindow.SaveData.Save();
                this.Close();
            }
            else
            {
                btnActivate.IsEnabled = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_mainWindow.CloseActivateWindow();
        }

        /// <summary>
        /// Copies the form into the shared SaveData without saving it; each caller decides when to
        /// call Save. The code is stored exactly as typed. If credentials are not remembered, both
        /// user name and password are blanked. A remembered user whose password is not remembered
        /// gets an empty password.
        /// </summary>
        private void StoreCredentials()
        {
            SaveData saveData = m_mainWindow.SaveData;
            saveData.Code = txtCode.Text;
            saveData.RememberCredentials = chkRememberCredentials.IsChecked.GetValueOrDefault(false);
            saveData.RememberPassword = chkRememberPassword.IsEnabled && chkRememberPassword.IsChecked.GetValueOrDefault(false);

            if (saveData.RememberCredentials)
            {
                saveData.UserName = txtEmail.Text;
                if (saveData.RememberPassword)
                {
                    saveData.Password = txtPassword.Password;
                }
                else
                {
                    saveData.Password = String.Empty;
                }
            }
            else
            {
                saveData.UserName = String.Empty;
                saveData.Password = String.Empty;
            }
        }

        /// <summary>
        /// Toggling remember-credentials always clears remember-password. It writes both flags
        /// straight into SaveData without saving, and enables the password box only if credentials
        /// are now remembered.
        /// </summary>
        private void chkRememberCredentials_Click(object sender, RoutedEventArgs e)
        {
            m_mainWindow.SaveData.RememberCredentials = chkRememberCredentials.IsChecked.GetValueOrDefault(false);
            m_mainWindow.SaveData.RememberPassword = false;
            chkRememberPassword.IsChecked = false;
            chkRememberPassword.IsEnabled = m_mainWindow.SaveData.RememberCredentials;
        }

        private void btnCreateNewAccount_Click(object sender, RoutedEventArgs e)
        {
            // Opens the registration page through Process.Start, which hands the address to the
            // system's default handler.
            System.Diagnostics.Process.Start(ROOT_WEB);
        }      

        /// <summary>
        /// Unlike activation, a successful status check stores the credentials but leaves the
        /// 11th-photo flag alone. The button is re-enabled whatever the result.
        /// </summary>
        private void btnGetStatus_Click(object sender, RoutedEventArgs e)
        {
            btnGetStatus.IsEnabled = false;
            WebService webService = WebService.Instance(m_mainWindow.SaveData);
            if (webService.CheckStatus(txtEmail.Text, txtPassword.Password))
            {
                StoreCredentials();
                m_mainWindow.SaveData.Save();
            }
            btnGetStatus.IsEnabled = true;
        }

        private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButtonStatus();
        }
        private void SetButtonStatus()
        {
            // All three actions need a non-empty email and password; the code field is not
            // checked. Example: email "a" with an empty password disables all three.
            btnActivate.IsEnabled = (txtEmail.Text.Length > 0 && txtPassword.Password.Length > 0);
            btnGetStatus.IsEnabled = btnActivate.IsEnabled;
            btnSaveCredentials.IsEnabled = btnActivate.IsEnabled;
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetButtonStatus();
        }

        /// <summary>
        /// Forces both remember boxes on and stores the credentials before validating, so they stay
        /// in the in-memory SaveData even if validation fails. A null or empty result from Validate
        /// means success; any other text is shown as the error.
        /// </summary>
        private void btnSaveCredentials_Click(object sender, RoutedEventArgs e)
        {
            btnSaveCredentials.IsEnabled = false;
            chkRememberCredentials.IsChecked = true;
            chkRememberPassword.IsEnabled = true;
            chkRememberPassword.IsChecked = true;
            StoreCredentials();
            var webService = WebService.Instance(m_mainWindow.SaveData);
            var results = webService.Validate(txtEmail.Text, txtPassword.Password, txtCode.Text);
            if (String.IsNullOrEmpty(results))
            {
                // With this flag and a saved user name and password, PathExtractor later calls
                // GoPro itself when the photo count reaches its billing threshold.
                m_mainWindow.SaveData.Is11thPhotoPurchaseEnabled = true;
                m_mainWindow.SaveData.Save();
                MessageBox.Show("Credentials valid. Remember, you must have internet at the time of the 11th photo upload to activate.  If unsure, use the purchase now function.",
                    "Internet Required", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                this.Close();
            }
            else
            {
                MessageBox.Show(results, "Validation Failed", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                btnSaveCredentials.IsEnabled = true;
            }
        }
    }
}

/*
 * Holds the app's persisted settings, credentials and activation expiry, loads them in the
 * constructor, and writes them to a binary file under the user's Personal folder. Strings are
 * passed through StringCipher before writing. Empty values are written as the SAVE_NULL marker so
 * they can be told apart on load. The expiry methods save at once, but the credential fields are
 * plain public fields that callers must follow with Save. IsActive and FormattedTimeLeft derive
 * the state from ExpirationDate and a force-active date.
 */
using System;
using System.IO;
using System.Windows;

namespace Slidecaster.WPF.Business
{
    public class SaveData
    {
        const string SAVE_FILENAME = "save.dat";
        const int SAVE_VERSION = 2;
        const string SAVE_SEPERATOR = "|";
        /// <summary>
        /// Written in place of a missing expiry, code or hot path; on load a value equal to it
        /// leaves the field unchanged.
        /// </summary>
        const string SAVE_NULL = "BLAHBLAH2348732947298789";
        private DateTime? ForceActiveTillDate = null;

        #region public properties
        public string UserName;
        public string Password;
        public string Code;
        public bool RememberCredentials;
        public bool RememberPassword;
        public bool Is11thPhotoPurchaseEnabled;
        public string HotPath;
        public DateTime? ExpirationDate = null;
        #endregion

        #region constructor
        /// <summary>
        /// Loading happens on construction. A failed load shows an error box and leaves the
        /// defaults in place, because Load deletes the bad file.
        /// </summary>
        public SaveData()
        {
            if (!Load())
            {
                MessageBox.Show("Problem Loading Save file.  Please re-enter credentials", "Save file corrupt", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion

        internal string FormattedExpirationDate
        {
            get
            {
                if (!ExpirationDate.HasValue)
                {
                    return String.Empty;
                }
                // {0:F} gives the full date and long time in the current culture.
                return String.Format("{0:F}", ExpirationDate.Value);
            }
        }

        internal DateTime SetExpiration(DateTime expirationDate)
        {
            ExpirationDate = expirationDate;
            this.Save();
            return ExpirationDate.Value;
        }
        internal void ClearExpiration()
        {
            ExpirationDate = null;
            this.Save();
        }

        /// <summary>
        /// Extends from the current expiry, or from now when none is set. An expiry already in the
        /// past is extended from that past time. Example: an expiry of yesterday 10:00 plus 60
        /// minutes gives yesterday 11:00, which is still inactive.
        /// </summary>
        public DateTime AddDuration(long minutes)
        {
            DateTime date = ExpirationDate ?? DateTime.Now;
            ExpirationDate = date.AddMinutes(minutes);
            this.Save();
            return ExpirationDate.Value;
        }
        /// <summary>
        /// True only while now is before ForceActiveTillDate; null gives false.
        /// </summary>
        private bool IsForceActive
        {
            get
            {
                if (!ForceActiveTillDate.HasValue)
                {
                    return false;
                }
                else
                {
                    return (DateTime.Now < ForceActiveTillDate.Value);
                }
            }
        }
        #region computed properties
        public bool IsActive
        {
            get
            {
                if (IsForceActive) return true;
                if (ExpirationDate.HasValue)
                {
                    // Active means the expiry is strictly later than now.
                    return ((ExpirationDate ?? DateTime.Now) > DateTime.Now);
                }
                return false;
            }
        }
        private string SaveExpirationDate
        {
            get
            {
                if (!ExpirationDate.HasValue)
                {
                    return SAVE_NULL;
                }
                // Stored as a tick count so Load can rebuild it with new DateTime(ticks).
                return ExpirationDate.Value.Ticks.ToString();
            }
        }
        private string SaveCode
        {
            get
            {
                if (String.IsNullOrEmpty(Code))
                {
                    return SAVE_NULL;
                }
                return Code;
            }
        }
        private string SaveHotPath
        {
            get
            {
                if (String.IsNullOrEmpty(HotPath))
                {
                    return SAVE_NULL;
                }
                return HotPath;
            }
        }
        #endregion
        #region save methods

        /// <summary>
        /// Force-active wins over everything else. Inactive shows one of two mode labels depending
        /// on the purchase flag. Active shows total hours including days.
        /// </summary>
        public string FormattedTimeLeft
        {
            get
            {
                if (IsForceActive)
                {
                    return "Active";
                }
                if (!IsActive)
                {
                    if (!Is11thPhotoPurchaseEnabled)
                    {
                        return "Free Desktop Mode";
                    }
                    return "Trial Desktop Mode - Purchase on 11th photo";
                }
                var time = ExpirationDate.Value;
                var difference = time.Subtract(DateTime.Now);
                // Example: 1 day 2 h 5 m 9 s left gives hours 2 + 1 * 24 = 26, shown as 26:05:09.
                int hours = difference.Hours + difference.Days * 24;
                return String.Format("Remote App Active - Expires in: {0:00}:{1:00}:{2:00}", hours, difference.Minutes, difference.Seconds);
            }
        }
        private string GetWorkingFolder()
        {
            // The folder is created on first use, so SaveFileName and Save can assume it exists.
            string temp = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            temp = System.IO.Path.Combine(temp, "WelriRio");
            temp = System.IO.Path.Combine(temp, "Slidecaster");
            if (!System.IO.Directory.Exists(temp))
            {
                System.IO.Directory.CreateDirectory(temp);
            }
            return temp;
        }
        private string SaveFileName
        {
            get
            {
                string path = GetWorkingFolder();
                return System.IO.Path.Combine(path, SAVE_FILENAME);
            }
        }
        /// <summary>
        /// Layout: an Int32 version, then the enciphered expiry, code and hot path, then a bool
        /// saying whether credentials follow, then the user name, a remember-password bool and the
        /// password if remembered. Credentials are written only when remembered and the user name
        /// is not blank; otherwise Load restores RememberCredentials as false. Load must read
        /// fields in exactly this order.
        /// </summary>
        public bool Save()
        {
            if (File.Exists(SaveFileName))
            {
                File.Delete(SaveFileName);
            }
            using (BinaryWriter br = new BinaryWriter(File.Open(SaveFileName, FileMode.Create)))
            {
                br.Write(SAVE_VERSION);
                br.Write(StringCipher.Encrypt(SaveExpirationDate));
                br.Write(StringCipher.Encrypt(SaveCode));
                br.Write(StringCipher.Encrypt(SaveHotPath));
                bool credentials = RememberCredentials && !String.IsNullOrWhiteSpace(UserName);
                br.Write(credentials);
                if (credentials) //if we must store credentials
                {
                    br.Write(StringCipher.Encrypt(UserName));
                    br.Write(RememberPassword);
                    if (RememberPassword)
                    {
                        br.Write(StringCipher.Encrypt(Password));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// A missing file counts as success and leaves the fields at their defaults. Version 1
        /// files have no hot path. Any other version number reads nothing but still returns true.
        /// </summary>
        public bool Load()
        {
            bool success = true;
            if (File.Exists(SaveFileName))
            {
                success = false;
                using (BinaryReader br = new BinaryReader(File.Open(SaveFileName, FileMode.Open)))
                {
                    // The credential fields are reset before reading, so a partial or failed read
                    // does not keep earlier values. Expiry, code and hot path are overwritten only
                    // when present.
                    RememberCredentials = false;
                    RememberPassword = false;
                    UserName = null;
                    Password = null;
                    try
                    {
                        int version = br.ReadInt32();
                        if (version == 1)
                        {
                            string expirationRaw = StringCipher.Decrypt(br.ReadString());
                            if (expirationRaw != SAVE_NULL)
                            {
                                long temp;
                                // A non-numeric expiry is ignored rather than failing the load.
                                if (Int64.TryParse(expirationRaw, out temp))
                                {
                                    ExpirationDate = new DateTime(temp);
                                }
                            }
                            string codeRaw = StringCipher.Decrypt(br.ReadString());
                            if (codeRaw != SAVE_NULL)
                            {
                                Code = codeRaw;
                            }
                            RememberCredentials = br.ReadBoolean();
                            if (RememberCredentials)
                            {
                                UserName = StringCipher.Decrypt(br.ReadString());
                                RememberPassword = br.ReadBoolean();
                                if (RememberPassword)
                                {
                                    Password = StringCipher.Decrypt(br.ReadString());
                                }
                            }                            
                        }
                        else if (version == 2)
                        {
                            string expirationRaw = StringCipher.Decrypt(br.ReadString());
                            if (expirationRaw != SAVE_NULL)
                            {
                                long temp;
                                if (Int64.TryParse(expirationRaw, out temp))
                                {
                                    ExpirationDate = new DateTime(temp);
                                }
                            }
                            string codeRaw = StringCipher.Decrypt(br.ReadString());
                            if (codeRaw != SAVE_NULL)
                            {
                                Code = codeRaw;
                            }
                            string hotPathRaw = StringCipher.Decrypt(br.ReadString());
                            if (hotPathRaw != SAVE_NULL)
                            {
                                HotPath = hotPathRaw;
                            }
                            RememberCredentials = br.ReadBoolean();
                            if (RememberCredentials)
                            {
                                UserName = StringCipher.Decrypt(br.ReadString());
                                RememberPassword = br.ReadBoolean();
                                if (RememberPassword)
                                {
                                    Password = StringCipher.Decrypt(br.ReadString());
                                }
                            }
                        }
                        success = true;
                    }
                    catch (Exception)
                    {
                        // Any read or decipher failure marks the file as bad. It is deleted below,
                        // after the using block has closed the reader that holds it open.
                        success = false;
                    } 
                }
            }
            //if we have a problem deleting, we don't care, so don't raise an exception
            if (!success)
            {
                try
                {
                    File.Delete(SaveFileName);
                }
                catch (Exception)
                {
                }
            }
            return success;
        }
        #endregion
    }
}

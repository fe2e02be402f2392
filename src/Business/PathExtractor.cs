/*
 * Lazily created singleton that scans a photo folder for .jpg/.jpeg files, newest first, and feeds
 * them to the TCP Server and the slideshow. CollectPhotoFileNames rebuilds the cached list. It
 * caps that list when the folder plus its removed-files subfolder reach the billing threshold
 * while the server has valid clients and is not active, and then starts a purchase with saved
 * credentials or asks MainWindow for the activation dialog. SendIfServerConnected drives
 * SendUnsentThumbnail, which refreshes the list and sends the first photo not yet marked in
 * m_sentList; SetFilenameSent records a name as sent. HideFile moves a photo into the removed
 * subfolder, and photos there still count toward the threshold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Deusty.Net.Tcp;
using System.Windows;
using Slidecaster.WPF.Tcp;

namespace Slidecaster.WPF.Business
{
    public sealed class PathExtractor
    {
        //static members
        static PathExtractor m_instance = null;
        /// <summary>
        /// Lock for the double-checked creation in Instance.
        /// </summary>
        static readonly object m_padlock = new object();
        static Random m_random = new Random();
        /// <summary>
        /// When photos in the folder plus the removed subfolder reach this many, billing applies.
        /// </summary>
        private const int NumberPhotosToBillOn = 11;

        //instance members
        List<FileInformation> m_photosInPath = new List<FileInformation>();
        int m_numberFilesInDirectory = 0;
        /// <summary>
        /// Null means no limit was chosen remotely, which NumberSelectedFromRemote reads as
        /// Int32.MaxValue.
        /// </summary>
        int? m_numberPhotosToShow = null;
        string m_newestFileName = String.Empty;
        FileInformation m_lastShownFile = new FileInformation();
        /// <summary>
        /// Maps file name to a sent flag; a missing key and a false value both count as unsent.
        /// </summary>
        Dictionary<string, bool> m_sentList = new Dictionary<string, bool>();
        public int CheckForNewPhotosInSeconds = 1;
        Server m_server;
        MainWindow m_mainWindow;
        bool m_gatheringFiles = false;
        bool m_checkingForFiles = false;
        /// <summary>
        /// Cap on cached photos. Int32.MaxValue means no cap; CollectPhotoFileNames lowers it when
        /// billing applies.
        /// </summary>
        int m_maxAllowed = Int32.MaxValue;

        #region constructors
        private PathExtractor(MainWindow mainWindow, Server server)
        {
            m_mainWindow = mainWindow;
            m_server = server;
            m_numberPhotosToShow = null;
            CheckForNewPhotosInSeconds = 1;
        }
        /// <summary>
        /// Only the first call uses its arguments. Later calls return the existing instance and
        /// ignore them, so the first caller must pass the MainWindow and the Server.
        /// </summary>
        public static PathExtractor Instance(MainWindow mainWindow = null, Server server = null)
        {
            if (m_instance == null)
            {
                lock (m_padlock)
                {
                    if (m_instance == null)
                    {
                        m_instance = new PathExtractor(mainWindow, server);
                    }
                }
            }
            return m_instance;
        }
        #endregion

        #region public Properties
        
        public string Path { get; set; } 

        #endregion

        #region private methods

        /// <summary>
        /// Random index in the range 0 to PhotoCount minus 1; returns 0 when PhotoCount is 0.
        /// </summary>
        private int RandomPhotoIndex
        {
            get
            {
                return m_random.Next(PhotoCount);
            }
        }
        #endregion

        #region Public Members
        public int NumberSelectedFromRemote
        {
            get
            {
                return m_numberPhotosToShow ?? Int32.MaxValue;
            }
        }
        /// <summary>
        /// The remote selection limits the count only while the server is active; otherwise every
        /// photo is allowed. The setter stores the value whatever the server state.
        /// </summary>
        public int NumberPhotosToShow
        {
            get
            {
                if (m_server.IsActive)
                {
                    return NumberSelectedFromRemote;
                }
                else
                {
                    return Int32.MaxValue;
                }
            }
            set
            {
                m_numberPhotosToShow = value;
            }

        }

        /// <summary>
        /// Example: 30 photos cached and a remote limit of 10 gives 10 while the server is active
        /// and 30 while it is not.
        /// </summary>
        public int PhotoCount
        {
            get
            {
                return Math.Min(m_photosInPath.Count, NumberPhotosToShow);
            }
        }
        public int NumberFilesInDirectory
        {
            get { return m_numberFilesInDirectory; }
        }

        /// <summary>
        /// Counts the removed subfolder too, so hiding photos does not let the list grow past the
        /// cap.
        /// </summary>
        private bool CanRefreshFileList
        {
            get
            {
                return (m_numberFilesInDirectory + HideFolderFileCount) <= m_maxAllowed;
            }
        }
        #region FileGathering
            
        public void CollectPhotoFileNames()
        {
            // Guards against re-entry; the flag is reset in the finally block even if the scan
            // throws.
            if (m_gatheringFiles) return;
            m_gatheringFiles = true;
            try
            {
                DirectoryInfo di = new DirectoryInfo(Path);
                // The *.jp*g pattern matches more than .jpg/.jpeg, so names are checked again
                // below. Sorting by newest creation time, with ties by name, puts the newest photo
                // at index 0.
                var temp = di.GetFiles("*.jp*g",
                    SearchOption.TopDirectoryOnly).OrderByDescending(f => f.CreationTime).ThenBy(f => f.Name).ToList();
                m_numberFilesInDirectory = temp.Count;
                m_maxAllowed = Int32.MaxValue; //just to reset this in case the user activated and we need to see all the photos
                // Example: 8 files plus 3 removed reach 11. With valid clients and an inactive
                // server, m_maxAllowed becomes 11 - (1 + 3) = 7, which keeps the shown plus
                // removed photos one below the threshold.
                if (m_numberFilesInDirectory + HideFolderFileCount >= NumberPhotosToBillOn
                    && m_server.HasValidClients()
                    && !m_server.IsActive)
                {
                    bool showDialog = true;
                    m_maxAllowed = NumberPhotosToBillOn - (1 + HideFolderFileCount);
                    // While WebService is already in a query, neither a purchase nor the dialog is
                    // started. Otherwise, saved credentials plus the purchase flag trigger GoPro
                    // with its last argument true, where Activate passes false, in place of the
                    // dialog.
                    if (!WebService.Instance(m_mainWindow.SaveData).InQuery)
                    {
                        if (m_mainWindow.SaveData.Is11thPhotoPurchaseEnabled
                            && !String.IsNullOrWhiteSpace(m_mainWindow.SaveData.UserName)
                            && !String.IsNullOrWhiteSpace(m_mainWindow.SaveData.Password))
                        {

                            var username = m_mainWindow.SaveData.UserName;
                            var password = m_mainWindow.SaveData.Password;
                            var code = m_mainWindow.SaveData.Code;
                            WebService.Instance(m_mainWindow.SaveData).GoPro(username, password, code, true);
                            showDialog = false;
                        }
                    }
                    else
                    {
                        showDialog = false;
                    }
                    if (showDialog)
                    {
                        // At most one activation dialog is opened here.
                        if (!m_mainWindow.IsActiveDialogActive())
                        {
                            m_mainWindow.ShowActivateDialog();
                        }
                    }
                }
                // A cached list already over the cap is dropped, so the block below rebuilds it
                // with at most m_maxAllowed entries.
                if (!CanRefreshFileList && m_photosInPath.Count > m_maxAllowed)
                {
                    m_photosInPath = new List<FileInformation>();
                }
                // The list is rebuilt when under the cap or when it is empty. Otherwise the
                // existing capped list is kept, so new photos are not added while billing holds
                // them back.
                if (CanRefreshFileList || m_photosInPath.Count == 0)
                {
                    m_photosInPath = new List<FileInformation>();
                    if (!String.IsNullOrEmpty(Path))
                    {
                        foreach (var f in temp)
                        {
                            if (f.Name.ToLower().EndsWith(".jpg") || f.Name.ToLower().EndsWith(".jpeg"))
                            {
                                // Since files come newest first, the cap keeps the newest
                                // m_maxAllowed photos.
                                if (m_photosInPath.Count >= m_maxAllowed)
                                {
                                    break;
                                }
                                if (f.Exists)
                                {
                                    FileInformation fi = new FileInformation();
                                    fi.CreatedDate = f.CreationTime;
                                    // Convert.ToInt32 throws for a file over Int32.MaxValue bytes,
                                    // and that ends the scan.
                                    fi.Size = Convert.ToInt32(f.Length);
                                    fi.Path = f.FullName;
                                    m_photosInPath.Add(fi);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                m_gatheringFiles = false;
            }
        }
        /// <summary>
        /// Marks every photo past the visible count as unsent, so photos held back by a remote
        /// limit are sent again if the limit grows. It then returns the first PhotoCount photos.
        /// </summary>
        public List<FileInformation> GetSubsetOfPhotoFileNames()
        {
            for (int i = PhotoCount; i < m_photosInPath.Count; i++)
            {
                m_sentList[m_photosInPath[i].FileName] = false;
            }
            return m_photosInPath.Take(PhotoCount).ToList();
        }
        /// <summary>
        /// Returns the newest photo the first time it becomes newest. After that it returns a
        /// random photo from the visible subset, different from the last one shown. It returns an
        /// empty FileInformation when nothing is cached.
        /// </summary>
        public FileInformation GetNextPhotoFile()
        {
            if (m_photosInPath.Count == 0)
            {
                return new FileInformation();
            }

            if ( m_newestFileName == m_photosInPath[0].Path
                && PhotoCount > 1)
            {
                FileInformation info = GetSubsetOfPhotoFileNames()[RandomPhotoIndex];
                // The PhotoCount > 1 check above leaves at least one other photo for this retry
                // loop to land on.
                while (m_lastShownFile.Path == info.Path)
                {
                    info = GetSubsetOfPhotoFileNames()[RandomPhotoIndex];
                }
                m_lastShownFile = info;
            }
            else
            {
                m_newestFileName = m_photosInPath[0].Path;
                m_lastShownFile = m_photosInPath[0];
            }
            return m_lastShownFile;
        }
        #endregion
        #region sending new files
        /// <summary>
        /// Does nothing while a send is already running, or when the server is not listening or has
        /// no valid clients.
        /// </summary>
        public void SendIfServerConnected()
        {
            if (m_checkingForFiles) return;
            if (!m_server.IsListening) return;
            if (!m_server.HasValidClients()) return;
            m_checkingForFiles = true;
            try
            {
                SendUnsentThumbnail();
            }
            finally
            {
                m_checkingForFiles = false;
            }

        }
        public void SendUnsentThumbnail()
        {
            CollectPhotoFileNames();
            FileInformation fi = GetNextUnsentPhoto(GetSubsetOfPhotoFileNames());
            if (fi != null)
            {
                m_server.SendImage(fi);
            }
        }
        /// <summary>
        /// Returns the first subset entry, newest first, that is not marked sent, or null if all
        /// are sent.
        /// </summary>
        public FileInformation GetNextUnsentPhoto(List<FileInformation> subset)
        {
            for (int i = 0; i < subset.Count; i++)
            {
                if (! m_sentList.ContainsKey(subset[i].FileName)
                    || !m_sentList[subset[i].FileName])
                {
                    return subset[i];
                }
            }
            return null;

        }
        public void SetFilenameSent(string name)
        {
            m_sentList[name] = true;
        }

        #endregion
        /// <summary>
        /// Scans the disk on every read and creates the removed subfolder if it is missing.
        /// </summary>
        public int HideFolderFileCount
        {
            get
            {
                string path = GetHideFolder();

                int count = Directory.GetFiles(path, "*.jp*g",
                    SearchOption.TopDirectoryOnly).Length;
                return count;
            }
        }

        public string GetHideFolder()
        {
            // Removed photos go into the Slidecaster-Removed subfolder of Path, joined with a
            // backslash.
            string path = String.Format("{0}\\Slidecaster-Removed", Path);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
        public void HideFile(string name)
        {
            string path = GetHideFolder();
            // Directory.Move also moves files. A missing source or an existing target name throws
            // before the sent list or the cache changes.
            Directory.Move(String.Format("{0}\\{1}", Path, name),
                String.Format("{0}\\{1}", path, name));
            m_sentList.Remove(name);
            // When refreshing is allowed, the next scan drops the file anyway. Under the cap the
            // cached list is frozen, so the entry is removed here. Breaking right after Remove
            // keeps the foreach enumerator from running on the changed list.
            if (!CanRefreshFileList)
            {
                foreach (var f in m_photosInPath)
                {
                    if (f.FileName == name)
                    {
                        m_photosInPath.Remove(f);
                        break;                        
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Clears every sent flag, so all visible photos are sent again.
        /// </summary>
        internal void ResetPhotoSentList()
        {
            m_sentList = new Dictionary<string, bool>();
        }
    }
}

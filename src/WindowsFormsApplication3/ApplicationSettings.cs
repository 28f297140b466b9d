/*
 * Keeps the launcher's user settings in one shared manager, created on first use of
 * ApplicationSettings.Instance, and stores them as XML under the user's roaming application data
 * folder. Each setter raises appSettingsChanged only when a value differs, and SaveAppSettings
 * writes only while that flag is up. LoadAppSettings must run before values are read. It copies a
 * deserialized instance's fields into this one, or applies fixed defaults when the file is missing
 * or unreadable. It then upgrades files from older versions and restores missing hotkeys and a
 * short server list, flagging each change so the next save persists it.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace WindowsFormsApplication3
{
    /// <summary>
    /// Every caller gets the same manager. Instance builds it with its fields at their type
    /// defaults and does not read the settings file itself.
    /// </summary>
    public static class ApplicationSettings
    {
        private static ApplicationSettingsManager m_instance;

        public static ApplicationSettingsManager Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new ApplicationSettingsManager();
                }
                return m_instance;
            }
        }
    }

    public class ApplicationSettingsManager
    {
        /// <summary>
        /// A saved Version below this value triggers the upgrade step in LoadAppSettings, and fresh
        /// defaults also get this value. Raising it sends every older file through that reset on
        /// its next load.
        /// </summary>
        const int CURRENT_VERSION = 1160;

        /// <summary>
        /// Dirty flag read by SaveAppSettings. Because it is a public field, XmlSerializer also
        /// writes it into the settings file, though LoadAppSettings never copies it back.
        /// </summary>
        public bool appSettingsChanged = false;

        int m_serverIndex;
        string m_roomJoin;
        string m_screenshotDir;
        Keys m_screenshotKey;
        string m_fileTimeFormat;
        string m_fileNamePrefix;
        int m_alignment;
        Keys m_alignHotKey;
        int m_kongversion;
        int m_quality;
        Keys m_fullscreenHotKey;
        bool m_fs_expand;
        bool m_fs_borderless;
        bool m_fs_startup;
        Keys m_optionsHotKey;
        int m_version;
        int m_scaleIndex;

        /// <summary>
        /// Unlike the other setters, this one flags a change on every assignment without comparing.
        /// Edits made to the returned dictionary itself do not raise the flag.
        /// </summary>
        public SerializableDictionary<string, string> ServersList 
        { 
            get
            {
                return md_servers;
            }
            set
            {
                md_servers = value;
                this.appSettingsChanged = true;
            }        
        }
        public int ServerIndex
        {
            get
            {
                return m_serverIndex;
            }
            set
            {
                // Assigning the value already held leaves the flag alone, so a later
                // SaveAppSettings writes nothing. The remaining setters follow the same pattern.
                if(value != m_serverIndex)
                {
                    m_serverIndex = value;
                    this.appSettingsChanged = true;
                }
            }        
        }
        public string RoomJoin
        {
            get
            {
                return m_roomJoin;
            }
            set
            {
                // String == compares contents, so an equal string from a different instance does
                // not count as a change.
                if (value != m_roomJoin)
                {
                    m_roomJoin = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public string ScreenshotDir
        {
            get
            {
                return m_screenshotDir;
            }
            set
            {
                if (value != m_screenshotDir)
                {
                    m_screenshotDir = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public Keys ScreenShotKey
        {
            get
            {
                return m_screenshotKey;
            }
            set
            {
                if (value != m_screenshotKey)
                {
                    m_screenshotKey = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public string FileTimeFormat
        {
            get
            {
                return m_fileTimeFormat;
            }
            set
            {
                if (value != m_fileTimeFormat)
                {
                    m_fileTimeFormat = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public string FileNamePrefix
        {
            get
            {
                return m_fileNamePrefix;
            }
            set
            {
                if (value != m_fileNamePrefix)
                {
                    m_fileNamePrefix = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public int Alignment
        {
            get
            {
                return m_alignment;
            }
            set
            {
                if (value != m_alignment)
                {
                    m_alignment = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public Keys AlignHotKey
        {
            get
            {
                return m_alignHotKey;
            }
            set
            {
                if (value != m_alignHotKey)
                {
                    m_alignHotKey = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public int KongVersion
        {
            get
            {
                return m_kongversion;
            }
            set
            {
                if (value != m_kongversion)
                {
                    m_kongversion = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public int Quality
        {
            get
            {
                return m_quality;
            }
            set
            {
                if (value != m_quality)
                {
                    m_quality = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public Keys FullscreenHotKey
        {
            get
            {
                return m_fullscreenHotKey;
            }
            set
            {
                if (value != m_fullscreenHotKey)
                {
                    m_fullscreenHotKey = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public bool FsExpand
        {
            get
            {
                return m_fs_expand;
            }
            set
            {
                if (value != m_fs_expand)
                {
                    m_fs_expand = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public bool FsBorderless
        {
            get
            {
                return m_fs_borderless;
            }
            set
            {
                if (value != m_fs_borderless)
                {
                    m_fs_borderless = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public bool FsApplyStartup
        {
            get
            {
                return m_fs_startup;
            }
            set
            {
                if (value != m_fs_startup)
                {
                    m_fs_startup = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public Keys OptionsHotKey
        {
            get
            {
                return m_optionsHotKey;
            }
            set
            {
                if (value != m_optionsHotKey)
                {
                    m_optionsHotKey = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public int Version
        {
            get
            {
                return m_version;
            }
            set
            {
                if(value != m_version)
                {
                    m_version = value;
                    this.appSettingsChanged = true;
                }
            }
        }
        public int ScaleIndex 
        {
            get
            {
                return m_scaleIndex;
            }
            set
            {
                if(value != m_scaleIndex)
                {
                    m_scaleIndex = value;
                    this.appSettingsChanged = true;
                }
            }
        }

        /// <summary>
        /// The current user's roaming application data folder, resolved when the manager is
        /// constructed. Being private, it is not part of the XML.
        /// </summary>
        string APP_DATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Created with the manager so a list exists before any load. LoadAppSettings swaps in the
        /// deserialized instance's dictionary.
        /// </summary>
        SerializableDictionary<string, string> md_servers = new SerializableDictionary<string, string>();
        
        /// <summary>
        /// Writes only when something changed; returns false with nothing written when no change
        /// was flagged, and false with the change still flagged when writing failed.
        /// </summary>
        public bool SaveAppSettings()
        {
            bool ret = false;
            if (this.appSettingsChanged)
            {
                StreamWriter mWriteFile = null;
                XmlSerializer mXmlSerializer = null;
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(APP_DATA_PATH + "\\Transformice Standalone");
                    // Creating the folder during the save lets the first save succeed where the
                    // folder does not exist yet.
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                    // Serializes the manager itself: public read/write properties and public
                    // fields become XML elements. A new persisted setting therefore needs a public
                    // property with both accessors.
                    mXmlSerializer = new XmlSerializer(typeof(ApplicationSettingsManager));
                    // Written to a side file first, so a failed write leaves the saved file whole.
                    string path = APP_DATA_PATH + "\\Transformice Standalone\\transformice.settings";
                    mWriteFile = new StreamWriter(path + ".tmp", false, Encoding.UTF8);
                    mXmlSerializer.Serialize(mWriteFile, this);
                    // Closed before the swap so the side file is flushed and released when it is
                    // moved.
                    mWriteFile.Close();
                    // File.Delete does nothing when the file is absent, so the first save also
                    // works. The delete is needed because File.Move fails when the target already
                    // exists.
                    File.Delete(path);
                    File.Move(path + ".tmp", path);
                    ret = true;
                    // Cleared only after the move, so any exception above keeps the flag set and a
                    // later call tries again.
                    this.appSettingsChanged = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n\n");
                    if (ex.InnerException != null)
                        MessageBox.Show(ex.InnerException.ToString());
                }
                finally
                {
                    if (mWriteFile != null)
                    {
                        // Covers exceptions thrown before the explicit Close. Closing an already
                        // closed writer a second time is harmless.
                        mWriteFile.Close();
                    }
                }
            }

            return ret;
        }

        public bool LoadAppSettings()
        {
            XmlSerializer mXmlSerializer = null;
            FileStream mReadFile = null;
            bool ret = false;
            try
            {
                mXmlSerializer = new XmlSerializer(typeof(ApplicationSettingsManager));
                FileInfo f = new FileInfo(APP_DATA_PATH + "\\Transformice Standalone\\transformice.settings");
                // Without a file, ret stays false and the defaults below are applied.
                if (f.Exists)
                {
                    mReadFile = f.OpenRead();
                    // Read into a separate instance, then copied into the private fields,
                    // bypassing the setters so loading raises no change flag by itself. A new
                    // setting must be added to this list, or it stays at its type default after
                    // loading.
                    ApplicationSettingsManager app_settings = (ApplicationSettingsManager)mXmlSerializer.Deserialize(mReadFile);
                    this.m_serverIndex = app_settings.ServerIndex;
                    this.m_roomJoin = app_settings.RoomJoin;
                    this.m_screenshotDir = app_settings.ScreenshotDir;
                    this.m_screenshotKey = app_settings.ScreenShotKey;
                    this.m_fileTimeFormat = app_settings.FileTimeFormat;
                    this.m_fileNamePrefix = app_settings.FileNamePrefix;
                    this.m_alignment = app_settings.Alignment;
                    this.m_alignHotKey = app_settings.AlignHotKey;
                    this.m_kongversion = app_settings.KongVersion;
                    this.md_servers = app_settings.md_servers;
                    m_quality = app_settings.Quality;
                    m_fullscreenHotKey = app_settings.FullscreenHotKey;
                    m_fs_expand = app_settings.FsExpand;
                    m_fs_borderless = app_settings.FsBorderless;

                    m_fs_startup = app_settings.FsApplyStartup;
                    m_optionsHotKey = app_settings.OptionsHotKey;
                    m_version = app_settings.Version;
                    m_scaleIndex = app_settings.ScaleIndex;

                    ret = true;
                }
            }
            catch (Exception ex)
            {
                // A corrupt or unreadable file only shows its message. Ret stays false, so the
                // defaults replace everything, and the flag they set makes the next save overwrite
                // the file.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (mReadFile != null)
                    mReadFile.Close();
            }
            if (!ret)
            {
                this.m_serverIndex = 0;
                this.m_roomJoin = "reddit";
                this.m_screenshotDir = "";
                this.m_fileTimeFormat = "MM-dd-yyyy HHmmss_fff";
                this.m_fileNamePrefix = "Transformice ";
                this.m_screenshotKey = Keys.F9;
                m_fullscreenHotKey = Keys.F11;
                this.m_alignHotKey = Keys.F12;
                this.m_optionsHotKey = Keys.F1;
                this.m_kongversion = 1283602370;
                m_quality = 2;
                m_fs_expand = true;
                m_fs_borderless = true;
                m_fs_startup = false;
                m_version = CURRENT_VERSION;
                m_scaleIndex = 2;

                // Cleared first because Dictionary.Add throws on a key already present, which
                // would happen if this manager's list already held entries.
                this.md_servers.Clear();
                this.md_servers.Add("English (1)", "http://en.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("English (2)", "http://en2.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Kongregate", "http://chat.kongregate.com/gamez/0008/7902/live/ChargeurTransformice.swf");
                this.md_servers.Add("French", "http://www.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Russian", "http://ru.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Brazilian (1)", "http://br.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Brazilian (2)", "http://br2.transformice.com/ChargeurTransformice.swf");
                // Flagged so the defaults reach disk on the first save.
                this.appSettingsChanged = true;
                // Returns early because the defaults already carry CURRENT_VERSION, non-None
                // hotkeys and seven servers, so the upgrade and repair steps would change nothing.
                return true;
            }

            //convert old version to compatible
            if(m_version < CURRENT_VERSION)
            {
                this.m_fileTimeFormat = "MM-dd-yyyy HHmmss_fff";
                this.m_fileNamePrefix = "Transformice ";
                this.m_optionsHotKey = Keys.F1;
                m_fullscreenHotKey = Keys.F11;
                m_fs_expand = true;
                m_fs_borderless = true;
                m_fs_startup = false;
                m_quality = 2;
                m_scaleIndex = 2;

                m_version = CURRENT_VERSION;
                this.appSettingsChanged = true;
            }
            

            // A hotkey that was absent from the file or saved as Keys.None, the enum's zero value,
            // is put back to its default.
            if (m_optionsHotKey == Keys.None)
            {
                m_optionsHotKey = Keys.F1;
                this.appSettingsChanged = true;
            }
            if(m_fullscreenHotKey == Keys.None)
            {
                m_fullscreenHotKey = Keys.F11;
                this.appSettingsChanged = true;
            }
            // A list with fewer than seven entries is replaced by the seven built-in servers,
            // dropping any custom entries; an empty list from a missing element counts too. With
            // seven or more, the saved list is kept.
            if(md_servers.Count < 7)
            {
                this.md_servers.Clear();
                this.md_servers.Add("English (1)", "http://en.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("English (2)", "http://en2.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Kongregate", "http://chat.kongregate.com/gamez/0008/7902/live/ChargeurTransformice.swf");
                this.md_servers.Add("French", "http://www.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Russian", "http://ru.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Brazilian (1)", "http://br.transformice.com/ChargeurTransformice.swf");
                this.md_servers.Add("Brazilian (2)", "http://br2.transformice.com/ChargeurTransformice.swf");
                this.appSettingsChanged = true;
            }
            // Both return paths give true, so the result does not tell a loaded file from applied
            // defaults.
            return true;
        }
     }

}

/*
 * Loads and saves the manager's settings as one MManagerData object serialized to XML in
 * mmanager.config, and looks up the picture assigned to each monitored server. ReadSettings
 * deserializes the file and forces out-of-range values back to defaults; WriteSettings serializes
 * the current ManagerData back to the file. Pictures are stored in the file by server name but
 * looked up at run time by TargetServerID, which is not serialized. So UpdateServerPictureServerID
 * must run after reading to fill in the IDs, and UpdateServerPictureToSaveInfo before writing to
 * refresh the names; both drop entries whose server is gone.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using ElneBex;
using ZennoTo.MonitoringManager.Configuration;

namespace ZennoTo.MonitoringManager
{
    #region ManagerConfiguration
    public class ManagerConfiguration
    {
        /// <summary>
        /// The log is supplied by the caller and is used here only for success and failure lines.
        /// </summary>
        private Log m_log;

        public MManagerData ManagerData { get; set; }
        public string FolderPath { get; set; }
        public string FileName { get; set; }
        public bool IsFirstTime { get; set; }

        /// <summary>
        /// Starts with default settings so ManagerData is usable even when ReadSettings finds no
        /// file; the path is CommonApplicationData\Vendor\ZennoTo\mmanager.config.
        /// </summary>
        public ManagerConfiguration(ref Log log)
        {
            ManagerData = new MManagerData();
            FolderPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Vendor\\ZennoTo");
            FileName = "mmanager.config";
            m_log = log;
        }

        private XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadSettings()
        {
            string filepath = Path.Combine(FolderPath, FileName);
            // A missing file is not an error: IsFirstTime is set and the constructor defaults stay
            // in place.
            if (!File.Exists(filepath))
            {
                IsFirstTime = true;
                m_log.Write(1, "Setting File does not exist.", "ManagerConfiguration::ReadSettings");
                return;
            }

            var settings = new XmlReaderSettings();
            // Document conformance requires a well-formed document with a single root element;
            // anything else makes reading throw.
            settings.ConformanceLevel = ConformanceLevel.Document;

            try
            {
                using (XmlReader reader = XmlReader.Create(filepath, settings))
                {
                    ReadXml(reader);
                }

                m_log.Write(1, "ReadSettings has been succeeded.", "ManagerConfiguration::ReadSettings");
            }
            catch
            {
                m_log.Write(1, "ReadSettings has been failed.", "ManagerConfiguration::ReadSettings");
                // Failures are logged and then rethrown to the caller. ManagerData is replaced
                // only after a complete deserialization, so on failure it keeps its previous
                // contents.
                throw;
            }
        }

        private void ReadXml(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(MManagerData));
            // Scans forward to the element named configuration, the XmlRoot name of MManagerData,
            // and deserializes from there; Deserialize consumes that whole element.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName.ToUpper() == "configuration".ToUpper())
                {
                    MManagerData configData = serializer.Deserialize(reader) as MManagerData;
                    // A null result keeps the previous ManagerData.
                    if (configData != null)
                    {
                        // Window bounds outside 0 to 3000 become -1, the value MManagerPosition
                        // starts Top and Left with; for example, Top 3200 and Left -50 both become
                        // -1.
                        if (configData.ManagerPosition.Height < 0 || configData.ManagerPosition.Height > 3000)
                        {
                            configData.ManagerPosition.Height = -1;
                        }
                        if (configData.ManagerPosition.Width < 0 || configData.ManagerPosition.Width > 3000)
                        {
                            configData.ManagerPosition.Width = -1;
                        }
                        if (configData.ManagerPosition.Top < 0 || configData.ManagerPosition.Top > 3000)
                        {
                            configData.ManagerPosition.Top = -1;
                        }
                        if (configData.ManagerPosition.Left < 0 || configData.ManagerPosition.Left > 3000)
                        {
                            configData.ManagerPosition.Left = -1;
                        }
                        // Option flags outside 0 to 1 fall back to 0.
                        if (configData.ManagerPosition.ServerPropertyOption < 0 || configData.ManagerPosition.ServerPropertyOption > 1)
                        {
                            configData.ManagerPosition.ServerPropertyOption = 0;
                        }
                        // The property panel width must stay within 324 to 1000; a width of 200 or
                        // 1200 becomes 324, its constructor default.
                        if (configData.ManagerPosition.ServerPropertyWidth < 324 || configData.ManagerPosition.ServerPropertyWidth > 1000)
                        {
                            configData.ManagerPosition.ServerPropertyWidth = 324;
                        }
                        // A count of zero, a negative count, or more than 30 servers per circle
                        // falls back to 10, the constructor default.
                        if (configData.ServersPerCircle <= 0 || configData.ServersPerCircle > 30)
                        {
                            configData.ServersPerCircle = 10;
                        }
                        if (configData.AnimationStopOption < 0 || configData.AnimationStopOption > 1)
                        {
                            configData.AnimationStopOption = 0;
                        }
                        // Background color numbers outside 0 to 2 fall back to 0.
                        if (configData.SpaceInfo.ServerBackgroundColorNumber < 0 || configData.SpaceInfo.ServerBackgroundColorNumber > 2)
                        {
                            configData.SpaceInfo.ServerBackgroundColorNumber = 0;
                        }

                        ManagerData = configData;
                    }
                }
            }
        }

        public void WriteSettings()
        {
            string filepath = Path.Combine(FolderPath, FileName);

            // The folder is created first because XmlWriter.Create does not create missing
            // directories.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }

            var settings = new XmlWriterSettings();
            // Four-space indentation; XmlWriter.Create overwrites any existing file at the path.
            settings.Indent = true;
            settings.IndentChars = "    ";

            try
            {
                using (XmlWriter writer = XmlWriter.Create(filepath, settings))
                {
                    WriteXml(writer);
                }

                m_log.Write(1, "WriteSettings has been succeeded.", "ManagerConfiguration::WriteSettings");
            }
            catch
            {
                // The failure is logged and the exception rethrown, as in ReadSettings.
                m_log.Write(1, "WriteSettings has been failed.", "ManagerConfiguration::WriteSettings");
                throw;
            }
        }

        private void WriteXml(XmlWriter writer)
        {
            // MEMO: add blank namespace
            XmlSerializerNamespaces serializerNamesspaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi and xsd declarations to the root element.
            serializerNamesspaces.Add(string.Empty, string.Empty);

            XmlSerializer serializer = new XmlSerializer(typeof(MManagerData));
            serializer.Serialize(writer, ManagerData, serializerNamesspaces);
        }

        /// <summary>
        /// Returns the first entry with this server ID, or null when none matches. It relies on IDs
        /// set by UpdateServerPictureServerID, since every loaded entry starts at -1.
        /// </summary>
        public MManagerServerPicture GetServerPcitureInfo(int serverID)
        {
            MManagerServerPicture serverpictureInfo = null;

            foreach (MManagerServerPicture serverpicture in ManagerData.ServerPictureList)
            {
                if (serverpicture.TargetServerID == serverID)
                {
                    serverpictureInfo = serverpicture;
                    break;
                }
            }

            return serverpictureInfo;
        }

        public void RemoveServerPcitureInfo(int serverID)
        {
            MManagerServerPicture serverpictureInfo = null;

            // The match is found first and removed after the loop, because removing from a List
            // while enumerating it makes the enumerator throw; only the first match is removed.
            foreach (MManagerServerPicture serverpicture in ManagerData.ServerPictureList)
            {
                if (serverpicture.TargetServerID == serverID)
                {
                    serverpictureInfo = serverpicture;
                    break;
                }
            }

            if (serverpictureInfo != null)
            {
                ManagerData.ServerPictureList.Remove(serverpictureInfo);
            }
        }

        /// <summary>
        /// A Selection entry uses the built-in picture for its PictureNumber, and a Custom entry
        /// loads its file if the file exists. With no entry, a missing file, or any exception,
        /// picture number 0 is returned instead.
        /// </summary>
        public BitmapImage GetBitmapImageFromTargetServerID(int serverID)
        {
            BitmapImage bitmapImage = null;

            try
            {
                foreach (MManagerServerPicture serverpicture in ManagerData.ServerPictureList)
                {
                    if (serverpicture.TargetServerID == serverID)
                    {
                        if (serverpicture.Type == MManagerServerPicture.PictureType.Selection)
                        {
                            bitmapImage = App.g_ManagerMain.GetBitmapImageFromPictureNumber(serverpicture.PictureNumber);
                        }
                        else
                        {
                            if (File.Exists(serverpicture.PicturePath))
                            {
                                // A relative path makes the Uri constructor throw, which lands in
                                // the catch and yields picture 0.
                                bitmapImage = new BitmapImage(new Uri(serverpicture.PicturePath));
                            }
                        }
                        break;
                    }
                }
                if (bitmapImage == null)
                {
                    bitmapImage = App.g_ManagerMain.GetBitmapImageFromPictureNumber(0);
                }
            }
            catch
            {
                // in case of exception, always return default picture.
                bitmapImage = App.g_ManagerMain.GetBitmapImageFromPictureNumber(0);
            }

            return bitmapImage;
        }

        /// <summary>
        /// Unlike GetServerPcitureInfo, this never returns null: with no match, it returns a new
        /// default entry (Selection, picture 0) that is not added to the list.
        /// </summary>
        public MManagerServerPicture GetMManagerServerPicture(int serverID)
        {
            MManagerServerPicture serverpicture = new MManagerServerPicture();

            foreach (MManagerServerPicture picture in ManagerData.ServerPictureList)
            {
                if (picture.TargetServerID == serverID)
                {
                    serverpicture = picture;
                    break;
                }
            }

            return serverpicture;
        }

        /// <summary>
        /// Rebuilds the list, keeping only entries whose TargetServerName is a key in
        /// targetServerList and copying that server's ServerID into them; entries whose name
        /// matches no key are dropped.
        /// </summary>
        public void UpdateServerPictureServerID(SortedList<string, MMTargetServer> targetServerList)
        {
            List<MManagerServerPicture> serverPictureList = new List<MManagerServerPicture>();

            foreach (MManagerServerPicture serverPicture in ManagerData.ServerPictureList)
            {
                MMTargetServer targetServer;
                if (targetServerList.TryGetValue(serverPicture.TargetServerName, out targetServer))
                {
                    serverPicture.TargetServerID = targetServer.ServerID;
                    serverPictureList.Add(serverPicture);
                }
            }

            ManagerData.ServerPictureList = serverPictureList;
        }

        /// <summary>
        /// The reverse mapping, done before saving: each entry whose ID matches a server takes that
        /// server's current Name, so renames reach the file. Entries matching no server are
        /// dropped, and an entry matching two servers with the same ID is added once for each.
        /// </summary>
        public void UpdateServerPictureToSaveInfo(SortedList<string, MMTargetServer> targetServerList)
        {
            List<MManagerServerPicture> serverPictureList = new List<MManagerServerPicture>();

            foreach (MManagerServerPicture serverPicture in ManagerData.ServerPictureList)
            {
                foreach (MMTargetServer targetServer in targetServerList.Values)
                {
                    if (targetServer.ServerID == serverPicture.TargetServerID)
                    {
                        serverPicture.TargetServerName = targetServer.Name;
                        serverPictureList.Add(serverPicture);
                    }
                }
            }

            ManagerData.ServerPictureList = serverPictureList;
        }
    }
    #endregion

    #region StartupOption
    /// <summary>
    /// Values of MManagerData.StartupOption: 1 shows the main window at start (NotifierSetting).
    /// </summary>
    public static class StartupOption
    {
        public const int NormalWindow = 1;
    }
    #endregion

    #region ManagerData
    /// <summary>
    /// The root name must match the element that ReadXml searches for.
    /// </summary>
    [XmlRoot("configuration")]
    public class MManagerData
    {
        /// <summary>
        /// Values of AnimationStopOption: 0 runs the animation; NotifierSetting writes 1 to stop it.
        /// </summary>
        public enum AnimationOption { Run };

        [XmlElement("startupOption")]
        public int StartupOption { get; set; }

        [XmlElement("animationStopOption")]
        public int AnimationStopOption { get; set; }

        [XmlElement("position")]
        public MManagerPosition ManagerPosition { get; set; }

        [XmlElement("serversPerCircle")]
        public int ServersPerCircle { get; set; }

        [XmlElement("space")]
        public MManagerSpace SpaceInfo { get; set; }

        [XmlArrayItem(Type = typeof(MManagerServerPicture), ElementName = "serverPictureInfo")]
        [XmlArray("serverPictureList")]
        public List<MManagerServerPicture> ServerPictureList { get; set; }

        /// <summary>
        /// These defaults serve a first run and also fill any element missing from the file, since
        /// XmlSerializer builds the object with this constructor before applying the elements it
        /// finds.
        /// </summary>
        public MManagerData()
        {
            StartupOption = 0;
            AnimationStopOption = 0;
            ManagerPosition = new MManagerPosition();
            ServersPerCircle = 10;
            SpaceInfo = new MManagerSpace();
            ServerPictureList = new List<MManagerServerPicture>();
        }
    }
    #endregion

    #region Configuration Data
    #region MManagerServerPicture
    public class MManagerServerPicture
    {
        public enum PictureType { Selection, Custom };

        /// <summary>
        /// The pictures a PictureNumber selects, in the order of the picture combo.
        /// </summary>
        public enum MManagerPictureList { SERVER1, SERVER_WEB, SERVER_DB, SERVER_WEB_DB, MAIL_SERVER, SERVER_DOCUMENT, PRINTER_NETWORK, WORKSTATION, WORKSTATION2, LAPTOP, LAPTOP2 };

        /// <summary>
        /// Not written to the file; after loading it is -1 until UpdateServerPictureServerID sets
        /// it from the server list.
        /// </summary>
        [XmlIgnore]
        public int TargetServerID { get; set; }

        [XmlElement("targetServerName")]
        public string TargetServerName { get; set; }

        [XmlElement("type")]
        public PictureType Type { get; set; }

        [XmlElement("pictureNumber")]
        public int PictureNumber { get; set; }

        /// <summary>
        /// Used only when Type is Custom; a Selection entry uses PictureNumber instead.
        /// </summary>
        [XmlElement("picturePath")]
        public string PicturePath { get; set; }

        public MManagerServerPicture()
        {
            TargetServerID = -1;
            TargetServerName = string.Empty;
            Type = PictureType.Selection;
            PictureNumber = 0;
            PicturePath = string.Empty;
        }
    }
    #endregion

    #region MManagerPosition
    public class MManagerPosition
    {
        [XmlElement("top")]
        public double Top { get; set; }

        [XmlElement("left")]
        public double Left { get; set; }
        
        [XmlElement("height")]
        public double Height { get; set; }

        [XmlElement("width")]
        public double Width { get; set; }

        [XmlElement("windowState")]
        public WindowState State { get; set; }

        [XmlElement("serverPropertyOption")]
        public int ServerPropertyOption { get; set; }

        [XmlElement("serverPropertyWidth")]
        public double ServerPropertyWidth { get; set; }

        public MManagerPosition()
        {
            // -1 for Top and Left is also the value ReadXml writes for out-of-range bounds.
            Top = -1;
            Left = -1;
            Height = 800;
            Width = 800;
            State = WindowState.Normal;
            ServerPropertyOption = 0;
            ServerPropertyWidth = 324;
        }
    }
    #endregion

    #region MManagerSpace
    public class MManagerSpace
    {
        [XmlElement("spaceNumber")]
        public int SpaceNumber { get; set; }

        [XmlElement("backgroundPicture")]
        public string BackgroundPicture { get; set; }

        [XmlElement("serverBackgroundColorNumber")]
        public int ServerBackgroundColorNumber { get; set; }

        [XmlElement("notifierConfigurationFolder")]
        public string NotifierConfigurationFolder { get; set; }

        [XmlElement("serverConfigurationFolder")]
        public string ServerConfigurationFolder { get; set; }

        public MManagerSpace()
        {
            SpaceNumber = 1;
            BackgroundPicture = string.Empty;
            ServerBackgroundColorNumber = 0;
            // Both folders default to the same folder that ManagerConfiguration stores
            // mmanager.config in.
            NotifierConfigurationFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Vendor\\ZennoTo");
            ServerConfigurationFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Vendor\\ZennoTo");
        }
    }
    #endregion
    #endregion
}

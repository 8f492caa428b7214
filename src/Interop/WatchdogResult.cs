using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoTo.Interop
{
    /// <summary>
    /// Reads the watchdog service's own status file, watchdog.result, the way ActionResult reads
    /// an action's result.
    /// </summary>
    public class WatchdogResult
    {
        public string FolderPath { get; set; }

        public WatchdogResult()
        {
            FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Vendor\\ZennoTo\\result");
        }

        /// <summary>
        /// Returns null when watchdog.result is not in FolderPath. With several result elements
        /// the last one wins.
        /// </summary>
        public WatchdogResultGeneral ReadResult()
        {
            string filePath = Path.Combine(FolderPath, "watchdog.result");
            if (!File.Exists(filePath))
            {
                return null;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Document;

            WatchdogResultGeneral result = null;
            using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(WatchdogResultGeneral));
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName.ToUpper() == "result".ToUpper())
                        {
                            result = serializer.Deserialize(reader) as WatchdogResultGeneral;
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The watchdog service's status: Status is 1 while monitoring runs, 0 when it is stopped.
    /// </summary>
    [XmlRoot("result")]
    public class WatchdogResultGeneral
    {
        [XmlElement("status")]
        public int Status { get; set; }

        [XmlElement("lastUpdate")]
        public DateTime LastUpdate { get; set; }
    }
}

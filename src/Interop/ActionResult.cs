/*
 * Stores and loads per-server, per-action monitoring results as XML files under a fixed folder in
 * the common application data directory. WriteResult names each file ServerName_ActionName.result
 * and serializes a ResultGeneral into it. ReadResult deserializes the result element back, then
 * recovers ServerName and ActionName from the file name, because those two properties are left out
 * of the XML. A round trip restores both names only when neither contains an underscore, since the
 * file name must split into exactly two parts.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.Interop
{
    public class ActionResult
    {
        public string FolderPath { get; set; }

        public ActionResult()
        {
            FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Vendor\\ZennoTo\\result");
        }

        public ResultGeneral ReadResult(string filePath)
        {
            // A missing file or a null path yields null rather than an exception, so callers must
            // check the return value.
            if (!File.Exists(filePath))
            {
                return null;
            }

            string serverName;
            string actionName;
            GetServerNameAndActionName(filePath, out serverName, out actionName); 

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Document;

            try
            {
                ResultGeneral result = null;

                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(ResultGeneral));

                        while (reader.Read())
                        {
                            // Element names are compared case-insensitively, so Result or RESULT
                            // also match; Deserialize then reads the whole element.
                            if (reader.NodeType == XmlNodeType.Element && reader.LocalName.ToUpper() == "result".ToUpper())
                            {
                                result = serializer.Deserialize(reader) as ResultGeneral;
                            }
                        }
                        reader.Close();
                    }
                    stream.Close();
                }
                result.ServerName = serverName;
                result.ActionName = actionName;
                    
                return result;
            }
            catch
            {
                throw;
            }
        }

        private void GetServerNameAndActionName(string filePath, out string serverName, out string actionName)
        {
            string name = Path.GetFileNameWithoutExtension(filePath);
            char[] divChars = { '_' };
            // The split on '_' must give exactly two parts: web01_ping.result gives server web01
            // and action ping, while a_b_c (three parts) or ping (one part) gives Unknown for
            // both.
            string[] splitName = name.Split(divChars);

            if (splitName.Length == 2)
            {
                serverName = splitName[0];
                actionName = splitName[1];
            }
            else
            {
                serverName = "Unknown";
                actionName = "Unknown";
            }
        }

        public void WriteResult(ResultGeneral result)
        {
            // Builds the same ServerName_ActionName pattern that GetServerNameAndActionName takes
            // apart, and replaces any earlier file for that pair.
            string filePath = Path.Combine(FolderPath, string.Format("{0}_{1}.result", result.ServerName, result.ActionName));

            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";

            try
            {
                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                    // adding its default xmlns:xsi and xmlns:xsd declarations to the root element.
                    namespaces.Add(string.Empty, string.Empty);

                    XmlSerializer serializer = new XmlSerializer(typeof(ResultGeneral));
                    serializer.Serialize(writer, result, namespaces);
                }
            }
            catch
            {
                throw;
            }
        }
    }

    /// <summary>
    /// The root element is result. The four XmlIgnore properties never reach the file, and
    /// ReadResult refills only ServerName and ActionName, so ActionType and ActionDirection keep
    /// their defaults after a read.
    /// </summary>
    [XmlRoot("result")]
    public class ResultGeneral
    {
        [XmlIgnore]
        public string ServerName { get; set; }

        [XmlIgnore]
        public string ActionName { get; set; }

        [XmlIgnore]
        public ActionType ActionType { get; set; }

        [XmlIgnore]
        public ActionDirection ActionDirection { get; set; }

        [XmlElement("notifier")]
        public int Notifier { get; set; }

        [XmlElement("response")]
        public ActionResultType Response { get; set; }

        [XmlElement("responseTime")]
        public long ResponseTime { get; set; }

        [XmlElement("information")]
        public string Information { get; set; }

        [XmlElement("lastUpdate")]
        public DateTime LastUpdate { get; set; }

        public ResultGeneral()
        {
        }
    }
}

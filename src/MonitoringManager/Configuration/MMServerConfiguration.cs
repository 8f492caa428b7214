/*
 * Loads and saves the monitored servers and the watchdog service settings as one XML file,
 * servers.config, in FolderPath. ReadSettings opens the file and hands the reader to ReadXml,
 * which picks out watchdogService and server elements, deserializes each with XmlSerializer,
 * numbers each server's actions and only then replaces ServerInfo. WriteSettings creates the
 * folder if needed, and WriteXml writes a configuration root holding the watchdog element and a
 * servers element with one server element per entry. ServerInfo is keyed and sorted by server
 * name, so names must be unique. Each MMTargetServer also holds its latest action results in
 * memory only, read under the list's SyncRoot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ElneBex;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Actions;

namespace ZennoTo.MonitoringManager.Configuration
{
    /// <summary>
    /// [クラス] 監視対象サーバーとWatchdogサービスの設定を管理する
    /// </summary>
    public class MMServerConfiguration
    {
        /// <summary>
        /// ログ
        /// </summary>
        private Log m_log;

        /// <summary>
        /// 監視対象サーバー（サーバー名がキー）
        /// </summary>
        public SortedList<string, MMTargetServer> ServerInfo { get; set; }

        /// <summary>
        /// Watchdogサービスの設定
        /// </summary>
        public MMWatchdogService WatchdogService { get; set; }

        /// <summary>
        /// 保存先設定ファイルのフォルダパス
        /// </summary>
        public String FolderPath { get; set; }

        /// <summary>
        /// 保存先設定ファイルのファイル名
        /// </summary>
        public String FileName { get; set; }

        /// <summary>
        /// [コンストラクタ] ログを必要とする
        /// </summary>
        /// <param name="log">ログ</param>
        public MMServerConfiguration(ref Log log)
        {
            // Both start ready to use, so settings written before any read save an empty server
            // list and the default watchdog values.
            ServerInfo = new SortedList<string, MMTargetServer>();
            WatchdogService = new MMWatchdogService();
            // The same folder as ManagerConfiguration's.
            FolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Vendor\ZennoTo");
            FileName = "servers.config";
            m_log = log;
        }

        /// <summary>
        /// [メソッド] サーバー情報を追加する
        /// </summary>
        public void AddServerInfo(MMTargetServer server)
        {
            // SortedList.Add throws ArgumentException when a server with the same name is already
            // present and ArgumentNullException for a null name, so a renamed server has to be
            // removed under its old name first.
            ServerInfo.Add(server.Name, server);
        }

        /// <summary>
        /// [メソッド] サーバー情報を削除する
        /// </summary>
        public void RemoveServerInfo(string name)
        {
            // Removing a name that is not present does nothing and throws no exception.
            ServerInfo.Remove(name);
        }

        /// <summary>
        /// [メソッド] サーバー情報を全て削除する
        /// </summary>
        public void ClearServerInfo()
        {
            ServerInfo.Clear();
        }

        /// <summary>
        /// [メソッド] 設定を読み込む
        /// </summary>
        public void ReadSettings()
        {
            String configurationPath = Path.Combine(this.FolderPath, this.FileName);
            // A missing file is not an error: it is logged and the settings go back to the
            // constructor defaults, the saved state of a file never written.
            if (!File.Exists(configurationPath))
            {
                m_log.Write(LogLevel.INFO, "Setting File does not exist.", "MMServerConfiguration::ReadSettings");
                // New instances replace the old ones, so previously read servers are dropped,
                // while a caller still holding the old list keeps its contents.
                ServerInfo = new SortedList<string, MMTargetServer>();
                WatchdogService = new MMWatchdogService();
                return;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // Document conformance makes the reader reject input that is not a single well-formed
            // document, for example two root elements.
            settings.ConformanceLevel = ConformanceLevel.Document;

            try
            {
                using (XmlReader reader = XmlReader.Create(configurationPath, settings))
                {
                    this.ReadXml(reader);
                }
                m_log.Write(LogLevel.INFO, "ReadSettings has been succeeded.", "MMServerConfiguration::ReadSettings");
            }
            catch
            {
                // Any exception from opening or parsing is logged and rethrown unchanged.
                // ServerInfo still holds the previous list, because ReadXml assigns it only after
                // the whole file is read, but WatchdogService may already be replaced if its
                // element came before the failure.
                m_log.Write(LogLevel.INFO, "ReadSettings has been failed.", "MMServerConfiguration::ReadSettings");
                throw;
            }
        }

        /// <summary>
        /// [メソッド] XMLデータを読み込む
        /// Action IDs are not saved: each server's actions get theirs from 1. Each action's type
        /// comes from the element it is stored under.
        /// </summary>
        /// <param name="reader">読み込み対象のXmlReader</param>
        private void ReadXml(XmlReader reader)
        {
            // One serializer per type, reused for every matching element in the loop.
            XmlSerializer serializerWatchdogService = new XmlSerializer(typeof(MMWatchdogService));
            XmlSerializer serializerTargetServer = new XmlSerializer(typeof(MMTargetServer));
            // Collected locally and assigned at the end, so servers no longer in the file
            // disappear and none of the old entries survive.
            SortedList<string, MMTargetServer> serverInfo = new SortedList<string, MMTargetServer>();

            // Deserialize moves the reader past the element it reads, so the next node is already
            // current: it is examined before Read is called again.
            bool isCurrent = false;
            while (isCurrent || reader.Read())
            {
                isCurrent = false;
                // Whitespace, end tags and the declaration are skipped; the configuration and
                // servers wrapper elements match neither name, so Read steps into them and finds
                // the server elements inside.
                if (reader.NodeType != XmlNodeType.Element) continue;

                if (reader.LocalName.ToUpper() == "watchdogService".ToUpper())
                {
                    MMWatchdogService ret = serializerWatchdogService.Deserialize(reader) as MMWatchdogService;
                    // WatchdogService is not reset first: a file without a watchdogService
                    // element, or a null result, keeps the current value, and a later element
                    // overrides an earlier one.
                    if (ret != null)
                    {
                        this.WatchdogService = ret;
                    }
                    isCurrent = true;
                }
                else if (reader.LocalName.ToUpper() == "server".ToUpper())
                {
                    MMTargetServer ret = serializerTargetServer.Deserialize(reader) as MMTargetServer;
                    if (ret != null)
                    {
                        // The counter restarts for each server, so ActionID is unique only within
                        // one server: a server whose file lists ping, web and port actions gets
                        // IDs 1, 2 and 3 in that order.
                        int actionID = 0;
                        foreach (MMAction action in ret.ActionList)
                        {
                            action.ActionID = ++actionID;
                            // Called once per action read, after its ID is set.
                            action.AnalyzeThisRecoveryInfo();
                        }
                        // A second server with a name already seen makes Add throw, which ends the
                        // whole read with ServerInfo unchanged.
                        serverInfo.Add(ret.Name, ret);
                    }
                    isCurrent = true;
                }
            }
            this.ServerInfo = serverInfo;
        }

        /// <summary>
        /// [メソッド] XMLデータを書き込む
        /// </summary>
        public void WriteSettings()
        {
            // 設定ファイルのパスを作成
            String outputPath = Path.Combine(this.FolderPath, this.FileName);

            // フォルダがなければ作る
            if (!Directory.Exists(this.FolderPath))
            {
                Directory.CreateDirectory(this.FolderPath);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            try
            {
                // XmlWriter.Create replaces an existing file of that name.
                using (XmlWriter writer = XmlWriter.Create(outputPath, settings))
                {
                    this.WriteXml(writer);
                }
                m_log.Write(LogLevel.INFO, "WriteSettings has been succeeded.", "MMServerConfiguration::WriteSettings");
            }
            catch
            {
                m_log.Write(LogLevel.INFO, "WriteSettings has been failed.", "MMServerConfiguration::WriteSettings");
                throw;
            }
        }

        /// <summary>
        /// [メソッド] XMLデータを書き込む
        /// </summary>
        /// <param name="writer">書き込み対象のXmlWriter</param>
        private void WriteXml(XmlWriter writer)
        {
            // The serializers write into this open element, so watchdogService and each server
            // become its children rather than separate documents.
            writer.WriteStartElement("configuration");
            XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
            // xmlns:xsi and xmlns:xsd declarations to each serialized element.
            nameSpace.Add(String.Empty, String.Empty);

            XmlSerializer serializerWatchdogService = new XmlSerializer(typeof(MMWatchdogService));
            serializerWatchdogService.Serialize(writer, this.WatchdogService, nameSpace);

            writer.WriteStartElement("servers");
            XmlSerializer serializerTargetServer = new XmlSerializer(typeof(MMTargetServer));
            // Values come out in key order, so the file lists servers sorted by name whatever
            // order they were added in.
            foreach (MMTargetServer server in this.ServerInfo.Values)
            {
                serializerTargetServer.Serialize(writer, server, nameSpace);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// [クラス] 監視対象サーバーの設定
    /// </summary>
    [XmlRoot("server")]
    public class MMTargetServer
    {
        /// <summary>
        /// サーバーを一意に識別するID
        /// Saved, so that reading the file again (Cancel) keeps the IDs the scene's models use.
        /// </summary>
        [XmlElement("serverID")]
        public int ServerID { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("ipAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// 0:IPv4 1:IPv6
        /// </summary>
        [XmlElement("ipAddressType")]
        public int IPAddressType { get; set; }

        /// <summary>
        /// Watchdog Passiveサービスのポート番号
        /// </summary>
        [XmlElement("port")]
        public int Port { get; set; }

        [XmlElement("type")]
        public TargetServerType Type { get; set; }

        [XmlElement("osType")]
        public TargetServerOSType OSType { get; set; }

        /// <summary>
        /// 再起動待機時間（ミリ秒）
        /// </summary>
        [XmlElement("rebootWaitingTime")]
        public int RebootWaitingTime { get; set; }

        /// <summary>
        /// アクションのリスト。要素名がアクションの種別を表す
        /// </summary>
        [XmlArray("actions")]
        [XmlArrayItem("ping", typeof(MMActionPing))]
        [XmlArrayItem("port", typeof(MMActionPort))]
        [XmlArrayItem("web", typeof(MMActionWeb))]
        [XmlArrayItem("database", typeof(MMActionDatabase))]
        [XmlArrayItem("process", typeof(MMActionProcess))]
        [XmlArrayItem("hardware", typeof(MMActionHardware))]
        [XmlArrayItem("eventLog", typeof(MMActionEventLog))]
        [XmlArrayItem("custom", typeof(MMActionCustom))]
        public ArrayList ActionList { get; set; }

        /// <summary>
        /// 最新のアクション実行結果（ResultGeneral、保存しない）
        /// </summary>
        [XmlIgnore]
        public ArrayList ActionResultList { get; set; }

        /// <summary>
        /// Defaults for a new server: passive service port 50001, one above the watchdog service's
        /// 50000, and a reboot wait of 300000 ms, five minutes.
        /// </summary>
        public MMTargetServer()
        {
            // Stays -1 when the file has no serverID element.
            ServerID = -1;
            Name = string.Empty;
            IPAddress = string.Empty;
            IPAddressType = 0;
            Port = 50001;
            Type = TargetServerType.None;
            OSType = TargetServerOSType.Windows;
            RebootWaitingTime = 300000;
            ActionList = new ArrayList();
            // Ignored by the serializer, so every server created by ReadXml starts with no results
            // and they must be gathered again after a read.
            ActionResultList = new ArrayList();
        }

        /// <summary>
        /// [メソッド] アクション名の最新の実行結果を返す。なければnull
        /// </summary>
        public ResultGeneral GetActionResult(string actionName)
        {
            // The lock only excludes code that locks the same SyncRoot; ArrayList itself does no
            // locking while it is enumerated.
            lock (ActionResultList.SyncRoot)
            {
                foreach (ResultGeneral result in ActionResultList)
                {
                    // Exact, case-sensitive comparison; with duplicate names the first result in
                    // the list wins, and an empty list gives null.
                    if (result.ActionName == actionName)
                    {
                        return result;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// [クラス] Watchdogサービスの設定
    /// </summary>
    [XmlRoot("watchdogService")]
    public class MMWatchdogService
    {
        /// <summary>
        /// 監視のオン・オフ（Controlの値）
        /// </summary>
        public enum WatchdogControl { Off = 0, On = 1 }

        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("ipAddress")]
        public string IPAddress { get; set; }

        /// <summary>
        /// 0:IPv4 1:IPv6
        /// </summary>
        [XmlElement("ipAddressType")]
        public int IPAddressType { get; set; }

        /// <summary>
        /// 設定ファイル監視間隔（ミリ秒）
        /// </summary>
        [XmlElement("pollingInterval")]
        public int PollingInterval { get; set; }

        [XmlElement("port")]
        public int Port { get; set; }

        /// <summary>
        /// 監視 1:オン 0:オフ
        /// </summary>
        [XmlElement("control")]
        public int Control { get; set; }

        /// <summary>
        /// Defaults: polling every 60000 ms, one minute, on port 50000, with monitoring on.
        /// </summary>
        public MMWatchdogService()
        {
            // The service is controlled on this machine (WatchdogServiceController).
            Name = Environment.MachineName;
            IPAddress = string.Empty;
            IPAddressType = 0;
            PollingInterval = 60000;
            Port = 50000;
            Control = (int)WatchdogControl.On;
        }
    }
}

/*
 * Loads and saves the notification settings as an XML file at FolderPath combined with FileName.
 * The constructor fills in defaults, and those defaults stay in place when the file is missing.
 * ReadSettings opens the file and hands the reader to ReadXml, which scans for the notifierSetting
 * and mail elements, deserializes each one and resets out-of-range values before replacing the
 * current object. WriteSettings creates the folder if it is missing and has WriteXml put both
 * sections under a configuration root. Both public methods log and then rethrow any failure.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using ElneBex;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Notifiers;

namespace ZennoTo.MonitoringManager.Configuration
{
    /// <summary>
    /// [クラス] 通知時の設定を管理する
    /// </summary>
    public class MMNotifierConfiguration
    {
        /// <summary>
        /// ログ
        /// </summary>
        private Log m_log;

        /// <summary>
        /// 通知の設定を行う
        /// </summary>
        public MMNotifierSetting NotifierSetting { get; set; }

        /// <summary>
        /// メール送信の設定を行う
        /// </summary>
        public MMNotifierMail NotifierMail { get; set; }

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
        public MMNotifierConfiguration(ref Log log)
        {
            // Defaults are set up front so both properties are non-null even when ReadSettings
            // finds no file.
            NotifierSetting = new MMNotifierSetting();
            NotifierMail = new MMNotifierMail();
            // On a typical system this resolves to C:\ProgramData\Vendor\ZennoTo, shared by all
            // users.
            FolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Vendor\ZennoTo");
            // Read and write both combine this name with FolderPath, so changing either one moves
            // the file for both.
            FileName = "notifier.config";
            m_log = log;
        }

        /// <summary>
        /// [メソッド] スキーマを取得する
        /// </summary>
        /// <returns>スキーマ</returns>
        private XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// [メソッド] 設定を読み込む
        /// </summary>
        public void ReadSettings()
        {
            String configurationPath = Path.Combine(this.FolderPath, this.FileName);
            // A missing file is not an error: it is logged and the current values, usually the
            // constructor defaults, are kept.
            if (!File.Exists(configurationPath))
            {
                m_log.Write(LogLevel.INFO, "Setting File does not exist.", "MMNotifierConfiguration::ReadSettings");
                return;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            // Document conformance expects a single well-formed root element; otherwise the reader
            // throws XmlException.
            settings.ConformanceLevel = ConformanceLevel.Document;

            try
            {
                // Disposing the reader closes the file handle even when ReadXml throws.
                using (XmlReader reader = XmlReader.Create(configurationPath, settings))
                {
                    this.ReadXml(reader);
                }
                m_log.Write(LogLevel.INFO, "ReadSettings has been succeeded.", "MMNotifierConfiguration::ReadSettings");
            }
            catch
            {
                m_log.Write(LogLevel.INFO, "ReadSettings has been failed.", "MMNotifierConfiguration::ReadSettings");
                throw;
            }
        }

        /// <summary>
        /// [メソッド] XMLデータを読み込む
        /// </summary>
        /// <param name="reader">読み込み対象のXmlReader</param>
        private void ReadXml(XmlReader reader)
        {
            XmlSerializer serializerNotifierSetting = new XmlSerializer(typeof(MMNotifierSetting));
            XmlSerializer serializerNotifierMail = new XmlSerializer(typeof(MMNotifierMail));

            // Only element nodes are examined; text, whitespace and end tags are skipped.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;

                // Both names are upper-cased, so the match ignores case; for example
                // "NOTIFIERSETTING" also matches.
                if (reader.LocalName.ToUpper() == "notifierSetting".ToUpper())
                {
                    // Deserialize consumes the whole element and leaves the reader past its end
                    // tag; a null result leaves the current setting untouched.
                    MMNotifierSetting ret = serializerNotifierSetting.Deserialize(reader) as MMNotifierSetting;
                    if (ret != null)
                    {
                        // The three flags accept only 0 or 1; any other value, such as 7, falls
                        // back to 0 (off).
                        if(ret.MailEnabled != 0 && ret.MailEnabled != 1)
                        {
                            ret.MailEnabled = 0;
                        }
                        if (ret.BalloonEnabled != 0 && ret.BalloonEnabled != 1)
                        {
                            ret.BalloonEnabled = 0;
                        }
                        if (ret.PopupEnabled != 0 && ret.PopupEnabled != 1)
                        {
                            ret.PopupEnabled = 0;
                        }
                        // Level must be 0, 1 or 2; for example 3 becomes 0.
                        if (ret.Level != 0 && ret.Level != 1 && ret.Level != 2)
                        {
                            ret.Level = 0;
                        }
                        // The whole object is replaced, and elements absent from the file keep the
                        // values set by the MMNotifierSetting constructor.
                        this.NotifierSetting = ret;
                    }
                }

                // This is a separate if, not an else, so it tests whatever node the reader is on
                // after any earlier Deserialize.
                if (reader.LocalName.ToUpper() == "mail".ToUpper())
                {
                    MMNotifierMail ret = serializerNotifierMail.Deserialize(reader) as MMNotifierMail;
                    if (ret != null)
                    {
                        // Ports outside 0–65535 fall back to 25; for example 70000 becomes 25.
                        if(ret.SMTPPort < 0 || 65535 < ret.SMTPPort)
                        {
                            ret.SMTPPort = 25;
                        }
                        // SMTPAuth accepts only 0 through 5; anything else becomes 0.
                        if (ret.SMTPAuth != 0 && ret.SMTPAuth != 1 && ret.SMTPAuth != 2 && ret.SMTPAuth != 3 && ret.SMTPAuth != 4 && ret.SMTPAuth != 5)
                        {
                            ret.SMTPAuth = 0;
                        }

                        // Ports outside 0–65535 fall back to 110.
                        if(ret.POPPort < 0 || 65535 < ret.POPPort)
                        {
                            ret.POPPort = 110;
                        }
                        this.NotifierMail = ret;
                    }
                }
            }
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
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(this.FolderPath);
            }

            // Settingsを設定
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            try
            {
                // XmlWriter.Create replaces an existing file at this path.
                using (XmlWriter writer = XmlWriter.Create(outputPath, settings))
                {
                    this.WriteXml(writer);
                }
                m_log.Write(LogLevel.INFO, "WriteSettings has been succeeded.", "MMNotifierConfiguration::WriteSettings");
            }
            catch
            {
                m_log.Write(LogLevel.INFO, "WriteSettings has been failed.", "MMNotifierConfiguration::WriteSettings");
                throw;
            }
        }

        /// <summary>
        /// [メソッド] XMLデータを書き込む
        /// </summary>
        /// <param name="writer">書き込み対象のXmlWriter</param>
        private void WriteXml(XmlWriter writer)
        {
            // 書き込み処理
            writer.WriteStartElement("configuration");
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding
            // xmlns:xsi and xmlns:xsd attributes to each section.
            XmlSerializerNamespaces nameSpace = new XmlSerializerNamespaces();
            nameSpace.Add(String.Empty, String.Empty);

            XmlSerializer serializerNotifierSetting = new XmlSerializer(typeof(MMNotifierSetting));
            // The settings section is written first, then the mail section, both as children of
            // configuration, where ReadXml looks for them by element name.
            serializerNotifierSetting.Serialize(writer, this.NotifierSetting, nameSpace);

            XmlSerializer serializerNotifierMail = new XmlSerializer(typeof(MMNotifierMail));
            serializerNotifierMail.Serialize(writer, this.NotifierMail, nameSpace);

            // Closes the configuration root opened at the start of this method.
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Values of MMNotifierSetting.BalloonEnabled: 0 means no balloon.
    /// </summary>
    public static class MMBalloonStatus
    {
        /// <summary>
        /// Matches the 0 that the MMNotifierSetting constructor assigns to BalloonEnabled.
        /// </summary>
        public const int NO = 0;
    }

    /// <summary>
    /// [クラス] 通知を行う設定をセットするクラス
    /// </summary>
    [XmlRoot("notifierSetting")]
    public class MMNotifierSetting
    {
        /// <summary>
        ///  メール通知を行うかどうか 0:行わない 1:行う
        /// </summary>
        [XmlElement("mailEnabled")]
        public int MailEnabled { get; set; }

        /// <summary>
        ///  バルーン通知を行うかどうか 0:行わない 1:行う
        /// </summary>
        [XmlElement("balloonEnabled")]
        public int BalloonEnabled { get; set; }

        /// <summary>
        ///  ポップアップ通知を行うかどうか 0:行わない 1:行う
        /// </summary>
        [XmlElement("popupEnabled")]
        public int PopupEnabled { get; set; }

        /// <summary>
        ///  通知する対象を指定する 0:全ての通知を行う 1:リカバリ通知のみ行う 2:「要確認」のみ行う
        /// </summary>
        [XmlElement("level")]
        public int Level { get; set; }

        /// <summary>
        /// デフォルトの設定値で初期化する
        /// </summary>
        public MMNotifierSetting()
        {
            // All four values start at 0, which ReadXml also uses as the fallback for out-of-range
            // input.
            this.MailEnabled = 0;
            this.BalloonEnabled = 0;
            this.PopupEnabled = 0;
            this.Level = 0;
        }
    }
}

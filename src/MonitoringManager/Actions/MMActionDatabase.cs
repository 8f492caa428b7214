/*
 * Holds the settings for a database monitoring action and maps each one to an XML element; the
 * constructor gives a new action its defaults.
 */
using System;

using ZennoTo.Interop;
using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Global;

using System.Xml;
using System.Xml.Serialization;

namespace ZennoTo.MonitoringManager.Actions
{
    public class MMActionDatabase : MMAction
    {
        /// <summary>
        /// XmlSerializer reads and writes these element names, so stored XML no longer matches if
        /// they change.
        /// </summary>
        [XmlElement("thresholdCount")]
        public int ThresholdCount { get; set; }  // 閾値カウント

        [XmlElement("dsn")]
        public string DSN { get; set; }  // ODBCデータソース名

        [XmlElement("user")]
        public string User { get; set; }  // 接続ユーザ

        [XmlElement("password")]
        public string Password { get; set; }  // 接続パスワード

        [XmlElement("connectionOnly")]
        public int ConnectionOnly { get; set; }  // 接続のみする

        [XmlElement("table")]
        public string Table { get; set; }  // テーブル名

        [XmlElement("connectionTimeout")]
        public int ConnectionTimeout { get; set; }  // 接続タイムアウト

        [XmlElement("commandTimeout")]
        public int CommandTimeout { get; set; }  // コマンドタイムアウト
 
        /// <summary>
        /// XmlSerializer calls this constructor before reading, so these values remain for any
        /// element missing from the XML.
        /// </summary>
        public MMActionDatabase()
        { 
            Type = ZennoTo.BaseComponents.ActionType.Database;
            Validity = ActionValidity.Valid;
            // In milliseconds: 60 * 1000 = 60000.
            CheckInterval = 60 * 1000; // 60sec.
            ThresholdCount = 3;
            ConnectionOnly = 0;
            ConnectionTimeout = 15;
            CommandTimeout = 30;
        }
    }
}

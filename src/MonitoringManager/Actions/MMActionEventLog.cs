/*
 * An event-log monitoring action whose XML form adds to the MMAction base which event levels and
 * logs to watch, database connection settings, and recovery trigger information.
 */
using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Actions
{
    public class MMActionEventLog : MMAction
    {
        /// <summary>
        /// The level and log switches are ints used as flags; the constructor sets each one to 1 or
        /// 0.
        /// </summary>
        [XmlElement("eventError")]
        public int EventError { get; set; }
        [XmlElement("eventWarning")]
        public int EventWarning { get; set; }
        [XmlElement("eventInformation")]
        public int EventInformation { get; set; }

        [XmlElement("logApplication")]
        public int LogApplication { get; set; }
        [XmlElement("logSecurity")]
        public int LogSecurity { get; set; }
        [XmlElement("logSystem")]
        public int LogSystem { get; set; }

        [XmlElement("dsn")]
        public string DSN { get; set; }

        [XmlElement("user")]
        public string User { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("connectionTimeout")]
        public int ConnectionTimeout { get; set; }

        [XmlElement("commandTimeout")]
        public int CommandTimeout { get; set; }

        [XmlElement("initialTimeSpan")]
        public int InitialTimeSpan { get; set; }

        [XmlElement("recoveryTriggerInformation")]
        public string RecoveryTriggerInformation { get; set; }

        /// <summary>
        /// Defaults are passive direction, errors and warnings on, information off, all three logs
        /// on, CheckInterval 600000 (ten times MMActionCustom's 60000), and timeouts of 15 and 30.
        /// XML elements present on load replace these values.
        /// </summary>
        public MMActionEventLog()
        {
            Type = ActionType.EventLog;
            Validity = ActionValidity.Valid;
            CheckInterval = 600000;

            Direction = ActionDirection.Passive;
            EventError = 1;
            EventWarning = 1;
            EventInformation = 0;

            LogApplication = 1;
            LogSecurity = 1;
            LogSystem = 1;

            ConnectionTimeout = 15;
            CommandTimeout = 30;
            InitialTimeSpan = 0;
        }
    }
}

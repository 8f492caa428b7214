using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Actions
{
    #region MMActionProcess
    public class MMActionProcess : MMAction
    {
        /// <summary>
        /// The process's file name, for example notepad.exe.
        /// </summary>
        [XmlElement("process")]
        public string Process { get; set; }

        /// <summary>
        /// How many copies of the process are expected to run.
        /// </summary>
        [XmlElement("number")]
        public int Number { get; set; }

        public MMActionProcess()
        {
            Type = ActionType.Process;
            Validity = ActionValidity.Valid;
            CheckInterval = 60000;
            Direction = ActionDirection.Active;
            Process = string.Empty;
            Number = 1;
        }
    }
    #endregion
}

using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Actions
{
    #region MMActionPing
    public class MMActionPing : MMAction
    {
        [XmlElement("thresholdCount")]
        public int ThresholdCount { get; set; }

        /// <summary>
        /// Defaults for a ping check, like MMActionPort: three failures before the threshold and an
        /// interval of 60000.
        /// </summary>
        public MMActionPing()
        {
            Type = ActionType.Ping;
            Validity = ActionValidity.Valid;
            CheckInterval = 60000;
            Direction = ActionDirection.Active;
            ThresholdCount = 3;
        }
    }
    #endregion
}

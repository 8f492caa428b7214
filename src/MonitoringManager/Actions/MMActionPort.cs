/*
 * Port-check action whose constructor presets it as valid and active, with CheckInterval 60000 and
 * ThresholdCount 3; PortNumber stays 0 until a caller sets it.
 */
using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Actions
{
    #region MMActionPort
    public class MMActionPort : MMAction
    {
        [XmlElement("thresholdCount")]
        public int ThresholdCount { get; set; }
        [XmlElement("portNumber")]
        public int PortNumber { get; set; }

        public MMActionPort()
        {
            Type = ActionType.Port;
            Validity = ActionValidity.Valid;
            CheckInterval = 60000;
            Direction = ActionDirection.Active;
            ThresholdCount = 3;
        }
    }
    #endregion
}

/*
 * Hardware monitoring action whose settings are read and written through XML: a threshold count
 * plus CPU, RAM and disk thresholds. The constructor makes it a valid, passive action with a check
 * interval of 60000, a threshold count of 3 and each threshold at 80.
 */
using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Actions
{
    public class MMActionHardware : MMAction
    {
        /// <summary>
        /// The XmlElement names here, not the property names, are the element names used in the
        /// serialized XML.
        /// </summary>
        [XmlElement("thresholdCount")]
        public int ThresholdCount { get; set; }

        [XmlElement("cpuThreshold")]
        public int CPUThreshold { get; set; }

        [XmlElement("ramThreshold")]
        public int RAMThreshold { get; set; }

        [XmlElement("hddThreshold")]
        public int HDDThreshold { get; set; }

        public MMActionHardware()
        {
            this.Type = ActionType.Hardware;
            this.Validity = ActionValidity.Valid;
            this.CheckInterval = 60000;
            this.Direction = ActionDirection.Passive;
            this.ThresholdCount = 3;
            this.CPUThreshold = 80;
            this.RAMThreshold = 80;
            this.HDDThreshold = 80;
        }
    }
}

/*
 * A custom monitoring action whose XML form adds a threshold count, a DLL and a class name to the
 * MMAction base.
 */
using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Actions
{
    public class MMActionCustom : MMAction
    {
        [XmlElement("thresholdCount")]
        public int ThresholdCount { get; set; }

        [XmlElement("dll")]
        public string DLL { get; set; }

        [XmlElement("className")]
        public string ClassName { get; set; }

        /// <summary>
        /// Defaults are a valid custom action, CheckInterval 60000 and ThresholdCount 3; elements
        /// present in deserialized XML replace them.
        /// </summary>
        public MMActionCustom()
        {
            Type = ActionType.Custom;
            Validity = ActionValidity.Valid;
            CheckInterval = 60000;

            ThresholdCount = 3;
        }
    }
}

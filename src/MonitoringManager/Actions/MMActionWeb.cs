/*
 * Describes a web monitoring action whose URL and threshold count are read from XML elements; the
 * constructor presets type Web, Valid validity, a 60000 check interval and a threshold of 3.
 */
using System;
using System.Xml.Serialization;

namespace ZennoTo.MonitoringManager.Actions
{
    public class MMActionWeb : ZennoTo.BaseComponents.MMAction
    {
        [XmlElement("thresholdCount")]
        public int ThresholdCount { get; set; }

        [XmlElement("url")]
        public string URL { get; set; }

        public MMActionWeb() : base()
        {
            Type = ZennoTo.BaseComponents.ActionType.Web;
            Validity = ZennoTo.BaseComponents.ActionValidity.Valid;
            CheckInterval = 60 * 1000;
            ThresholdCount = 3;
        }
    }
}

/*
 * Holds the notifier's on/off choices for balloon, message box and mail alerts plus a list of mail
 * addresses. It saves them to, or loads them from, a manager.config XML file beside the entry
 * assembly. The constructor sets the defaults and fixes the file path, which WriteSetting and
 * ReadSetting then share. Flag changes raise PropertyChanged, and the address list is an
 * observable collection, so bound views can follow both.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Collections.ObjectModel;

namespace ZennoTo.MonitoringManager
{
    public class NotifierSettingData : INotifyPropertyChanged
    {
        /// <summary>
        /// ReadSetting clears and refills this same instance rather than replacing it, so bindings
        /// to it stay attached.
        /// </summary>
        public ObservableCollection<string> MailAddressList { get; set; }
        private bool m_isBalloon;
        private bool m_isMessageBox;
        private bool m_isMail;
        private string m_filePath;

        public bool IsBalloon
        {
            get {return m_isBalloon; }
            set
            {
                m_isBalloon = value;
                NotifyPropertyChanged("IsBalloon");
            }
        }

        public bool IsMessageBox
        {
            get { return m_isMessageBox; }
            set
            {
                m_isMessageBox = value;
                NotifyPropertyChanged("IsMessageBox");
            }
        }

        public bool IsMail
        {
            get { return m_isMail; }
            set
            {
                m_isMail = value;
                NotifyPropertyChanged("IsMail");
            }
        }

        /// <summary>
        /// Fields are set directly here, so no PropertyChanged is raised for the defaults; the one
        /// empty address would be written as an empty MailAddress1 element.
        /// </summary>
        public NotifierSettingData()
        {
            MailAddressList = new ObservableCollection<string>();
            m_isBalloon = true;
            m_isMail = false;
            m_isMessageBox = false;
            MailAddressList.Add(string.Empty);

            m_filePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "manager.config");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void WriteSetting()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "    ";
            using (XmlWriter writer = XmlWriter.Create(m_filePath, settings))
            {
                // Flags are written as 1 or 0, and each address gets its own element numbered from
                // 1, e.g. two addresses give MailAddress1 and MailAddress2.
                writer.WriteStartElement("NoticeSetting");

                writer.WriteStartElement("IsBalloon");
                writer.WriteValue((m_isBalloon)?(1):(0));
                writer.WriteEndElement();

                writer.WriteStartElement("IsMessageBox");
                writer.WriteValue((m_isMessageBox) ? (1) : (0));
                writer.WriteEndElement();

                writer.WriteStartElement("IsMail");
                writer.WriteValue((m_isMail) ? (1) : (0));
                writer.WriteEndElement();

                int mailAddressNumber = 1;
                foreach (string address in MailAddressList)
                {
                    writer.WriteStartElement(string.Format("{0}{1}", "MailAddress", mailAddressNumber.ToString()));
                    writer.WriteValue(address);
                    writer.WriteEndElement();
                    mailAddressNumber++;
                }

                writer.Close();    
            }
        }

        public void ReadSetting()
        {
            // With no file, the current values, such as the constructor defaults, are kept
            // unchanged.
            if (!(File.Exists(m_filePath))) { return; }            
            using (XmlReader reader = XmlReader.Create(m_filePath))
            {
                // The list is cleared only once the file opens; if the file holds no MailAddress
                // elements, the list ends up empty, without the default blank entry.
                MailAddressList.Clear();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "IsBalloon":
                                // Assigning through the property raises PropertyChanged. Only the
                                // text 1 gives true, any other integer gives false, and
                                // non-integer text makes int.Parse throw.
                                IsBalloon = (int.Parse(reader.ReadString()) == 1);
                                break;
                            case "IsMessageBox":
                                IsMessageBox = (int.Parse(reader.ReadString()) == 1);
                                break;
                            case "IsMail":
                                IsMail = (int.Parse(reader.ReadString()) == 1);
                                break;
                            default:
                                // Any element whose name starts with MailAddress is taken,
                                // whatever its number, and added in document order.
                                if (reader.LocalName.StartsWith("MailAddress"))
                                {
                                    MailAddressList.Add(reader.ReadString());
                                }
                                break;
                        }
                    }
                }
                reader.Close();
            }
        }
    }
}

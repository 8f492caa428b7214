/*
 * Holds the settings of one target server as an object whose changes can be observed. Each setter
 * except ServerID stores the new value and then raises PropertyChanged with that property's name.
 * Listeners therefore see every assignment, even one that repeats the current value. ServerID is
 * an auto-property and announces nothing.
 */
using System;

using System.ComponentModel;

using ZennoTo.BaseComponents;


namespace ZennoTo.MonitoringManager
{
    public class TargetServerProperty : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check lets a setter run with no subscribers. The passed name must match the
        /// property exactly for listeners that compare names.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Changes to ServerID raise no event, so observers never learn of them.
        /// </summary>
        public int ServerID { get; set; }

        private string m_name;
        public string Name
        {
            get { return m_name; }
            set
            {
                // The value is stored before notifying, so a handler reading Name gets the new
                // value.
                m_name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string m_ipAddress;
        public string IPAddress
        {
            get { return m_ipAddress; }
            set
            {
                m_ipAddress = value;
                NotifyPropertyChanged("IPAddress");
            }
        }

        private int m_ipAddressType;
        /// <summary>
        /// Any int is accepted here, with no range check.
        /// </summary>
        public int IPAddressType
        {
            get { return m_ipAddressType; }
            set
            {
                m_ipAddressType = value;
                NotifyPropertyChanged("IPAddressType");
            }
        }

        private int m_port;
        public int Port
        {
            get { return m_port; }
            set
            {
                m_port = value;
                NotifyPropertyChanged("Port");
            }
        }

        private TargetServerType m_type;
        public TargetServerType Type
        {
            get { return m_type; }
            set
            {
                m_type = value;
                NotifyPropertyChanged("Type");
            }
        }

        private TargetServerOSType m_OSType;
        public TargetServerOSType OSType
        {
            get { return m_OSType; }
            set
            {
                m_OSType = value;
                NotifyPropertyChanged("OSType");
            }
        }

        private int m_rebootWaitingTime;
        public int RebootWaitingTime
        {
            get { return m_rebootWaitingTime; }
            set
            {
                m_rebootWaitingTime = value;
                // There is no equality check, so assigning the same value still raises the event.
                NotifyPropertyChanged("RebootWaitingTime");
            }
        }
    }
}

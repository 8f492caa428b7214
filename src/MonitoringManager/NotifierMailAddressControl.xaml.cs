/*
 * Shows one MailAddressData through WPF data binding. A caller sets MailAddressInfo and then calls
 * Load, which makes that object the DataContext so the view's bindings read its fields.
 * MailAddressData raises PropertyChanged from each setter, so bound elements refresh when the
 * number or address changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// NotifierMailAddressControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NotifierMailAddressControl : UserControl
    {
        public MailAddressData MailAddressInfo { get; set; }
        public NotifierMailAddressControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Binding is set only here, so assigning a new MailAddressInfo later has no effect on the
        /// view until Load is called again.
        /// </summary>
        public void Load()
        {
            this.DataContext = MailAddressInfo;
        }
    }
    public class MailAddressData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        private int m_addressNumber;
        public int AddressNumber 
        {
            get { return m_addressNumber; }
            set { m_addressNumber = value; NotifyPropertyChanged("AddressNumber"); }
        }
        private string m_address; 
        public string Address
        {
            get { return m_address; }
            set { m_address = value; NotifyPropertyChanged("Address"); }
        }
    }
}

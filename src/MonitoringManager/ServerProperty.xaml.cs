/*
 * A WPF user control that edits a TargetServerProperty through data binding and raises
 * ServerTypeChanged when the user picks a server type. Assigning TargetServerInfo makes it the
 * DataContext. The Loaded handler runs LoadTargetServerInfo, which clears the m_loading flag, and
 * only after that do combo selections raise the event.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Markup;
using System.ComponentModel;

using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager
{
    public partial class ServerProperty : System.Windows.Controls.UserControl
    {
        #region State
        /// <summary>
        /// Stays true until LoadTargetServerInfo finishes with a non-null TargetServerInfo. If none
        /// was assigned by load time, the flag never clears and ServerTypeChanged is never raised.
        /// </summary>
        private bool m_loading = true;
        #endregion

        #region Event
        public delegate void ServerTypeChangedEventHandler(TargetServerType type);
        public event ServerTypeChangedEventHandler ServerTypeChanged;
        #endregion

        private TargetServerProperty m_targetServerInfo;
        public TargetServerProperty TargetServerInfo
        {
            get { return m_targetServerInfo; }
            set
            {
                // Detaching from the previous object stops its property changes from reaching this
                // control after it has been replaced.
                if (m_targetServerInfo != null)
                {
                    m_targetServerInfo.PropertyChanged -= new PropertyChangedEventHandler(m_targetServerInfo_PropertyChanged);
                }

                m_targetServerInfo = value;
                this.DataContext = m_targetServerInfo;
                m_targetServerInfo.PropertyChanged += new PropertyChangedEventHandler(m_targetServerInfo_PropertyChanged);
            }
        }

        public ServerProperty()
        {
            InitializeComponent();
        }

        private void m_targetServerInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_loading)
            {
                return;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTargetServerInfo(m_targetServerInfo);
        }
        public void StartAroundBorderAnimation()
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0;
            animation.To = 1;
            // With AutoReverse, each of the three iterations goes from 0 to 1 and back, taking 500
            // ms each way, so the border blinks three times over 3 seconds.
            animation.RepeatBehavior = new RepeatBehavior(3);
            animation.AutoReverse = true;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            // Afterwards the editor goes back to full opacity instead of holding the last value, 0.
            animation.FillBehavior = FillBehavior.Stop;
            this.borderServerProperty.BeginAnimation(Border.OpacityProperty, animation);
        }

        private void LoadTargetServerInfo(TargetServerProperty targetServerInfo)
        {
            if (this.TargetServerInfo == null)
            {
                return;
            }

            try
            {
            }
            finally
            {
                // Placed in finally so the flag is cleared even if the loading step throws.
                m_loading = false;
            }
        }

        private void comboServerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedIndex is cast straight to TargetServerType, so the combo's item order
                // must follow the enum order; index 0 never raises the event.
                if (!m_loading && this.comboServerType.SelectedIndex != 0 && ServerTypeChanged != null)
                {
                    //設定を読込ている間はスルー.
                    ServerTypeChanged.Invoke((BaseComponents.TargetServerType)this.comboServerType.SelectedIndex);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from ServerTypeChanged subscribers are logged here and do not
                // propagate out of the selection handler.
                App.g_log.Write(1, string.Format("ServerProperty : Error : {0}", ex.ToString()), "ServerProperty::comboServerType_SelectionChanged");
            }
        }
    }
}

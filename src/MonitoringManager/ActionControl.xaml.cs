/*
 * Shows one monitoring action as a collapsible card: a title, a type-specific settings panel that
 * slides open and shut, and status text with a flashing border for the latest result. The caller
 * sets ServerActionSetting before the control loads. The Loaded handler then builds the matching
 * settings panel once and passes its SettingChanged on to this control's subscribers. A left click
 * toggles the panel, and on closing it reads the panel's values back to dim or undim the icon; a
 * right click offers a delete menu that raises SettingDeleteRequest. Callers pass each result to
 * UpdateResultStatus to refresh the text and start the border flash.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

using ZennoTo.MonitoringManager;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Actions;
using ZennoTo.MonitoringManager.Works;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// ActionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ActionControl : UserControl
    {
        // serverに登録されているActionSetting
        public MMAction ServerActionSetting { get; set; }

        /// <summary>
        /// Copied from ServerActionSetting.ActionID when the panel is built on Loaded; until then
        /// it keeps the int default of 0.
        /// </summary>
        public int ActionID { get; private set; }

        // 設定を変更したかどうかのフラグ。
        public bool IsChangedSetting = false;

        // Action種別別設定UI
        private UIElement m_settingUIElement = null;

        // 設定内容変更イベント
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        // 設定削除要求イベント
        public delegate void SettingDeleteRequestEventHandler(MMAction deleteAction);
        /// <summary>
        /// Raised from the context menu with the whole ServerActionSetting; the control does not
        /// remove itself, so a subscriber has to.
        /// </summary>
        public event SettingDeleteRequestEventHandler SettingDeleteRequest;

        // 結果通知用アニメーション
        private Storyboard m_noticeStoryboard;

        /// <summary>
        /// True while the panel is open or opening. StartSettingAnimation sets it before the
        /// animation runs, so a second click during the slide already reverses direction.
        /// </summary>
        private bool m_isShowing = false;

        public ActionControl()
        {
            InitializeComponent();
            // Has to follow InitializeComponent, because the storyboard targets borderBackground,
            // which the XAML creates.
            this.InitializeStoryboard();

            gridRowSetting.Height = new GridLength(0);     // 設定画面が閉じているのでHeightを0に
            settingContainer.Visibility = Visibility.Collapsed;	// 設定画面が閉じているのでHiddenに
        }

        /// <summary>
        /// Builds the one storyboard reused for every result flash. borderBackground's opacity
        /// rises from 0 to 0.4 in 500 ms and AutoReverse brings it back, so one cycle lasts 1 s.
        /// The repeat count is set on the storyboard each time StartBorderAnimation starts it.
        /// </summary>
        private void InitializeStoryboard()
        {
            m_noticeStoryboard = new Storyboard();

            DoubleAnimation animation = new DoubleAnimation();
            animation.From  = 0d;
            animation.To = 0.4d;
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            animation.AutoReverse = true;
            // アニメーション後は値を元に戻す。
            animation.FillBehavior = FillBehavior.Stop;
            animation.Completed += new EventHandler(animation_Completed);
            // The target is the element object itself rather than a name, so Begin can be called
            // without passing a containing element.
            Storyboard.SetTarget(animation, borderBackground);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            m_noticeStoryboard.Children.Add(animation);
        }

        /// <summary>
        /// Opens the panel at once without the slide animation, leaving the row at Auto height so
        /// it fits the panel; the next left click then reads the panel and closes it.
        /// </summary>
        public void OpenActionSetting()
        {
            settingContainer.Visibility = Visibility.Visible;
            OpenActionSettingFinally();
            m_isShowing = true;
        }

        /// <summary>
        /// Closes at once without animation; the panel and its edits stay in settingContainer.
        /// </summary>
        public void CloseActionSetting()
        {
            CloseActionSettingFinally();
            m_isShowing = false;
        }

        /// <summary>
        /// Returns true when the type's panel reports invalid input, and in that case mmAction
        /// stays null; otherwise mmAction is the panel's current setting. The Unknown type returns
        /// false with a null mmAction. The panel must already exist, which LoadActionAndSettings
        /// ensures on Loaded; before that m_settingUIElement is null and the method calls below
        /// throw.
        /// </summary>
        public bool GetActionSettingAndJudgeHavingFailedInput(out MMAction mmAction)
        {
            bool bFailed = false;
            mmAction = null;

            // Each case must match the one used in LoadActionAndSettings, since each branch casts
            // the stored panel to the class built there for that type.
            switch (this.ServerActionSetting.Type)
            {
                case ActionType.Ping:
                    bFailed = (m_settingUIElement as SetPing).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetPing).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetPing).GetSetting();
                    }
                    break;
                case ActionType.Port:
                    bFailed = (m_settingUIElement as SetPort).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetPort).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetPort).GetSetting();
                    }
                    break;
                case ActionType.Web:
                    bFailed = (m_settingUIElement as SetWeb).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetWeb).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetWeb).GetSetting();
                    }
                    break;
                case ActionType.Database:
                    bFailed = (m_settingUIElement as SetDB).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetDB).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetDB).GetSetting();
                    }
                    break;
                case ActionType.Hardware:
                    bFailed = (m_settingUIElement as SetHardware).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetHardware).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetHardware).GetSetting();
                    }
                    break;
                case ActionType.EventLog:
                    bFailed = (m_settingUIElement as SetEventLog).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetEventLog).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetEventLog).GetSetting();
                    }
                    break;
                case ActionType.Process:
                    bFailed = (m_settingUIElement as SetProcess).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetProcess).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetProcess).GetSetting();
                    }
                    break;
                case ActionType.Custom:
                    bFailed = (m_settingUIElement as SetCustom).HasFailedInput();
                    if (!bFailed)
                    {
                        (m_settingUIElement as SetCustom).HasChangedSetting();
                        mmAction = (m_settingUIElement as SetCustom).GetSetting();
                    }
                    break;
                // No panel exists for Unknown, so nothing is read.
                case ActionType.Unknown:
                    break;
            }
            return bFailed;
        }

        /// <summary>
        /// Passes the server-side setting, not the panel's edited values, to delete subscribers.
        /// </summary>
        private void MenuDeleteSetting_Click(object sender, EventArgs e)
        {
            OnSettingDeleteRequest(this.ServerActionSetting);
        }

        #region 設定画面Animation

        protected virtual void OnSettingDeleteRequest(MMAction action)
        {
            // With no subscribers the event field is null, hence the check.
            if (SettingDeleteRequest != null)
            {
                SettingDeleteRequest(action);
            }
        }

        /// <summary>
        /// Slides the settings row open or shut. The pixel target is the type's estimated panel
        /// height plus extra room for the recovery type: for a Ping action with ProcessStart
        /// recovery, 180 + 120 = 300 px. The Completed handlers then replace the pixel height with
        /// Auto on open or with 0 on close.
        /// </summary>
        private void StartSettingAnimation(bool isShow)
        {
            m_isShowing = isShow;

            // Recovery types other than these three add nothing.
            int extendRecoveryTypeHeight = 0;
            if (this.ServerActionSetting.RecoveryType == ZennoTo.BaseComponents.RecoveryType.ProcessStart)
            {
                extendRecoveryTypeHeight = 120;
            }
            else if (this.ServerActionSetting.RecoveryType == ZennoTo.BaseComponents.RecoveryType.ServiceRestart)
            {
                extendRecoveryTypeHeight = 40;
            }
            else if (this.ServerActionSetting.RecoveryType == ZennoTo.BaseComponents.RecoveryType.Custom)
            {
                extendRecoveryTypeHeight = 80;
            }

            // Closing always animates to 0.
            int to = (isShow) ? GetRowHeightByPixel(this.ServerActionSetting.Type) + extendRecoveryTypeHeight : 0;
            if (isShow)
            {
                // The panel is made visible first so its content shows while the row grows.
                settingContainer.Visibility = Visibility.Visible;
            }
            else
            {
                // コントロールが折りたたまれた後　title領域が変なサイズになるため、設定コンテンツ表示を実行せずにサイズ変更する
                gridRowSetting.Height = new GridLength(GetRowHeightByPixel(this.ServerActionSetting.Type) + extendRecoveryTypeHeight);
            }

            // A new animation object is made on each call, so each one carries only its own
            // Completed handler and handlers do not pile up across clicks.
            GridLengthAnimation gridLengthAnimation = new GridLengthAnimation();
            gridLengthAnimation.To = to;
            // FillBehavior.Stop drops the animated value when the animation ends, and the row
            // falls back to its local Height. The Completed handler sets that local value to Auto
            // or 0, so the row does not snap back to its starting size.
            gridLengthAnimation.FillBehavior = FillBehavior.Stop;
            gridLengthAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
            if (isShow)
            {
                gridLengthAnimation.Completed += new EventHandler(GridLengthShowAnimationCompleted);
            }
            else
            {
                gridLengthAnimation.Completed += new EventHandler(GridLengthHideAnimationCompleted);
            }

            // BeginAnimation with the default handoff replaces any height animation still running
            // from an earlier click.
            gridRowSetting.BeginAnimation(RowDefinition.HeightProperty, gridLengthAnimation);
        }

        /// <summary>
        /// Auto lets the row fit the panel's real height instead of the estimate used as the
        /// animation target.
        /// </summary>
        private void OpenActionSettingFinally()
        {
            gridRowSetting.Height = new GridLength(1, GridUnitType.Auto);     // 設定画面が閉じているのでHeightを変更
        }

        /// <summary>
        /// The same closed state the constructor sets: no height and nothing laid out.
        /// </summary>
        private void CloseActionSettingFinally()
        {
            gridRowSetting.Height = new GridLength(0);     // 設定画面が閉じているのでHeightを0に
            settingContainer.Visibility = Visibility.Collapsed;	// 設定画面が閉じているのでHiddenに
        }

        private void GridLengthShowAnimationCompleted(object sender, EventArgs e)
        {
            OpenActionSettingFinally();
        }

        private void GridLengthHideAnimationCompleted(object sender, EventArgs e)
        {
            CloseActionSettingFinally();
        }

        /// <summary>
        /// ANimation対象GridのGridLengthのサイズをピクセルに変更
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private int GetRowHeightByPixel(ActionType type)
        {
            // Estimated panel height in pixels, used only as the slide animation's target. Any
            // type not listed, such as Unknown, gets 100. Several values subtract 20; for example,
            // Port gives 230 - 20 = 210.
            int height = 100;
            switch (type)
            {
                case ActionType.Ping:
                    height = 200-20;
                    break;
                case ActionType.Port:
                    height = 230-20;
                    break;
                case ActionType.Web:
                    height = 300;
                    break;
                case ActionType.Database:
                    height = 400;
                    break;
                case ActionType.Hardware:
                    height = 300;
                    break;
                case ActionType.EventLog:
                    height = 500;
                    break;
                case ActionType.Process:
                    height = 230 - 20;
                    break;
                case ActionType.Custom:
                    height = 270 - 20;
                    break;
                default:
                    break;
            }
            return height;
        }

        #endregion 設定画面Animation

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded comes again when the control is put back in the tree; the panel built the
            // first time stays, with its edits.
            if (this.m_settingUIElement != null) return;
            this.LoadActionAndSettings();
        }

        /// <summary>
        /// Builds the type's settings panel from ServerActionSetting, sets the title and icon, and
        /// adds the panel to settingContainer, which stays collapsed until opened.
        /// </summary>
        private void LoadActionAndSettings()
        {
            // Without a setting nothing is built and m_settingUIElement stays null, so the next
            // Loaded tries again.
            if (this.ServerActionSetting == null)
            {
                return;
            }

            this.ActionID = this.ServerActionSetting.ActionID;
            this.labelActionName.Text = this.ServerActionSetting.Name;

            // Cleared so that a type with no panel leaves it null and the method stops before
            // adding anything.
            this.m_settingUIElement = null;

            switch (this.ServerActionSetting.Type)
            {
                case ActionType.Ping:
                    // The as cast hands the panel null if ServerActionSetting is not the matching
                    // subclass.
                    SetPing setPing = new SetPing(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionPing);
                    // This adds the delegate list that SettingChanged holds at this moment, so
                    // only handlers attached before Loaded receive the panel's changes.
                    setPing.SettingChanged += this.SettingChanged;
                    // A relative URI resolved against the application's resources; each type has
                    // its own icon.
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionPing.png", UriKind.Relative));
                    this.m_settingUIElement = setPing;
                    break;
                case ActionType.Port:
                    SetPort setPort = new SetPort(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionPort);
                    setPort.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionPort.png", UriKind.Relative));
                    this.m_settingUIElement = setPort;
                    break;
                case ActionType.Web:
                    SetWeb setWeb = new SetWeb(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionWeb);
                    setWeb.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionWeb.png", UriKind.Relative));
                    this.m_settingUIElement = setWeb;
                    break;
                case ActionType.Database:
                    SetDB setDB = new SetDB(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionDatabase);
                    setDB.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionDB.png", UriKind.Relative));
                    this.m_settingUIElement = setDB;
                    break;
                case ActionType.Hardware:
                    SetHardware setHardware = new SetHardware(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionHardware);
                    setHardware.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionHardware.png", UriKind.Relative));
                    this.m_settingUIElement = setHardware;
                    break;
                case ActionType.EventLog:
                    SetEventLog setEventLog = new SetEventLog(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionEventLog);
                    setEventLog.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionEventLog.png", UriKind.Relative));
                    this.m_settingUIElement = setEventLog;
                    break;
                case ActionType.Process:
                    SetProcess setProcess = new SetProcess(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionProcess);
                    setProcess.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionProcess.png", UriKind.Relative));
                    this.m_settingUIElement = setProcess;
                    break;
                case ActionType.Custom:
                    SetCustom setCustom = new SetCustom(this.ServerActionSetting as ZennoTo.MonitoringManager.Actions.MMActionCustom);
                    setCustom.SettingChanged += this.SettingChanged;
                    this.imageSetting.Source = new BitmapImage(new Uri("/Images/Settings/ActionCustom.png", UriKind.Relative));
                    this.m_settingUIElement = setCustom;
                    break;
                case ActionType.Unknown:
                    break;
            }

            // Unknown type: there is no panel, and the icon keeps its previous look.
            if (this.m_settingUIElement == null)
            {
                return;
            }

            // Dims the icon for an action stored as invalid; the left-click handler later sets the
            // opacity from the panel's current validity.
            if (this.ServerActionSetting.Validity == ActionValidity.Invalid)
            {
                this.imageSetting.Opacity = 0.5d;
            }

            this.settingContainer.Children.Add(this.m_settingUIElement);
        }

        /// <summary>
        /// Treats the action as valid, so only the result decides the text.
        /// </summary>
        public void UpdateResultStatus(ResultGeneral result, bool needSuccessAnimation)
        {
            UpdateResultStatus(result, needSuccessAnimation, true);
        }

        /// <summary>
        /// Fills the status, detail and last-update texts. An invalid action gets fixed text and a
        /// dimmed icon, and a null result gets the no-result text. A real result gets its mapped
        /// status, cleaned detail text and timestamp. Only the real-result branch starts a border
        /// animation.
        /// </summary>
        public void UpdateResultStatus(ResultGeneral result, bool needSuccessAnimation, bool validity)
        {
            string status = string.Empty;
            string information = string.Empty;
            string lastUpdate = string.Empty;

            App.g_log.Write(2,"Start UpdateResultStatus.", "ActionControl::UpdateResultStatus");

            // 無効なら、ステータスは固定文言にする
            if (!validity)
            {
                status = ManagerGlobal.ACTION_STATUS_INVALID_SETTING;
                information = string.Empty;
                lastUpdate = string.Empty;
                this.imageSetting.Opacity = 0.5d;  // 無効なので透過させる
            }
            else if (result == null)
            {
                status = ManagerGlobal.ACTION_STATUS_NO_RESULT;
                information = string.Empty;
                lastUpdate = string.Empty;
            }
            else
            {
                App.g_log.Write(2,"UpdateResultStatus action:" + result.ActionName + " response:" + result.Response.ToString(), "ActionControl::UpdateResultStatus");
                status = ManagerGlobal.GetActionStatusString(result.Response);
                // Turns backslash-r backslash-n sequences that arrive as plain characters into
                // real line breaks, so text holding those four characters between two words shows
                // on two lines.
                information = result.Information.Replace(@"\r\n", "\r\n");
                if (result.Response == ActionResultType.Recovery || result.Response == ActionResultType.RecoveryCompletion || result.Response == ActionResultType.RecoveryFailure)
                {
                    // 0|付き
                    int rPos = information.IndexOf('|');
                    // For recovery results only the part after the first '|' is shown, so "0|done"
                    // becomes "done"; text without '|' is kept whole.
                    if (rPos >= 0)
                    {
                        information = information.Substring(rPos + 1);
                    }
                }
                // In a custom format, '/' and ':' are replaced by the current culture's date and
                // time separators, so this text can differ by locale.
                lastUpdate = result.LastUpdate.ToString("yyyy/MM/dd HH:mm:ss");
                
                // BorderのAnimation開始 (a success flashes only when the caller asks for it)
                if (needSuccessAnimation || result.Response != ActionResultType.Success)
                {
                    // StartBorderAnimation ignores response types it has no colour for.
                    StartBorderAnimation(result.Response);
                }
            }
        
            App.g_log.Write(2,"Update status:" + status + " detail:" + information, "ActionControl::UpdateResultStatus");
            this.textStatus.Text = status;
            this.textLastUpdate.Text = lastUpdate;
            
            // The detail area is collapsed when there is no text, which covers both the invalid
            // and the no-result branches.
            this.gridData.Visibility = (information.Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            this.textData.Text = information;
        }

        /// <summary>
        /// Actionのステートに応じてBorderのアニメーションを開始する
        /// </summary>
        /// <param name="type"></param>
        private void StartBorderAnimation(ActionResultType type)
        {
            // CompleteFailure, RecoveryFailure and Recovery flash without end, while Failure,
            // RecoveryCompletion and Success flash three times. A forever flash only stops when a
            // later result restarts the storyboard, because Begin replaces the running one;
            // invalid or null results do not call this method.
            Color color = Colors.Gray;
            RepeatBehavior repeatBehavior = new RepeatBehavior(3);

            if (type == ActionResultType.CompleteFailure || type == ActionResultType.RecoveryFailure)
            {
                color = Colors.Red;
                repeatBehavior = RepeatBehavior.Forever;
            }
            else if (type == ActionResultType.Recovery)
            {
                color = Colors.Yellow;
                repeatBehavior = RepeatBehavior.Forever;
            }
            else if (type == ActionResultType.Failure)
            {
                color = Colors.Red;
                repeatBehavior = new RepeatBehavior(3);
            }
            else if (type == ActionResultType.RecoveryCompletion)
            {
                color = Colors.Yellow;
                repeatBehavior = new RepeatBehavior(3);
            }
            else if (type == ActionResultType.Success)
            {
                color = Colors.Aqua;
                repeatBehavior = new RepeatBehavior(3);
            }
            else
            {
                // Other response types change nothing, so any flash already running goes on.
                return;
            }

            // The storyboard only fades the border's opacity, so this brush colour is what the
            // flash shows.
            this.borderBackground.Background = new SolidColorBrush(color);
            // With three repeats of the 1 s cycle, a flash lasts about 3 s.
            m_noticeStoryboard.RepeatBehavior = repeatBehavior;
            m_noticeStoryboard.Begin();
        }

        /// <summary>
        /// アニメーションが終了したら呼ぶ処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void animation_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Toggles the panel. When it is open, the panel is read first. If its input is invalid or
        /// the type is Unknown, the method returns and the panel stays open. Otherwise the icon
        /// opacity follows the panel's validity and the panel closes.
        /// </summary>
        private void borderBackgroundNormal_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.m_isShowing)
            {
                bool changed = false;
                MMAction mmAction = null;

                switch (this.ServerActionSetting.Type)
                {
                    case ActionType.Ping:
                        if (!(m_settingUIElement as SetPing).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetPing).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetPing).GetSetting();
                        }
                        break;
                    case ActionType.Port:
                        if (!(m_settingUIElement as SetPort).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetPort).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetPort).GetSetting();
                        }
                        break;
                    case ActionType.Web:
                        if (!(m_settingUIElement as SetWeb).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetWeb).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetWeb).GetSetting();
                        }
                        break;
                    case ActionType.Database:
                        if (!(m_settingUIElement as SetDB).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetDB).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetDB).GetSetting();
                        }
                        break;
                    case ActionType.Hardware:
                        if (!(m_settingUIElement as SetHardware).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetHardware).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetHardware).GetSetting();
                        }
                        break;
                    case ActionType.EventLog:
                        if (!(m_settingUIElement as SetEventLog).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetEventLog).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetEventLog).GetSetting();
                        }
                        break;
                    case ActionType.Process:
                        if (!(m_settingUIElement as SetProcess).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetProcess).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetProcess).GetSetting();
                        }
                        break;
                    case ActionType.Custom:
                        if (!(m_settingUIElement as SetCustom).HasFailedInput())
                        {
                            changed = (m_settingUIElement as SetCustom).HasChangedSetting();
                            mmAction = (m_settingUIElement as SetCustom).GetSetting();
                        }
                        break;
                    case ActionType.Unknown:
                        break;
                }

                // Invalid input keeps the panel open so the user can correct it.
                if (mmAction == null)
                {
                    return;
                }

                // This also restores full opacity, undoing dimming set on load or by
                // UpdateResultStatus.
                if (mmAction.Validity == ActionValidity.Invalid)
                {
                    imageSetting.Opacity = 0.5d;
                }
                else
                {
                    imageSetting.Opacity = 1d;
                }
            }

            // m_isShowing is read here before StartSettingAnimation flips it.
            StartSettingAnimation(!m_isShowing);
        }

        /// <summary>
        /// Builds a fresh one-item menu on each right click and opens it at once; a failure is
        /// logged instead of thrown.
        /// </summary>
        private void borderBackgroundNormal_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ContextMenu contextMenu = new ContextMenu();
                MenuItem menuItem = new MenuItem();
                menuItem.Header = "この設定を削除する";
                menuItem.Click += new RoutedEventHandler(MenuDeleteSetting_Click);
                contextMenu.Items.Add(menuItem);
                contextMenu.IsOpen = true;
            }
            catch (System.Exception ex)
            {
                App.g_log.Write(1, ex.Message, "ActionControl:borderBackgroundNormal_MouseRightButtonDown");
            }
        }
    }
}

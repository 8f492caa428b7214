/*
 * Displays one monitored server as a collapsible card: a title and image, a status line with alert
 * colouring, a panel of ActionControl children and a server property editor, each opened and
 * closed by animating a grid row height. The constructor only stores the server and picture
 * objects and collapses both rows, and the real filling happens in LoadServerInfo when WPF raises
 * Loaded, which builds the child action controls and a separate TargetServerProperty copy for the
 * editor. Edits stay in that copy and in the children until GetTargetServerInfo validates them and
 * writes them back into the held MMTargetServer. The alert state and the selection state share the
 * outer border, and an Alert or Recovery state overrides the selection look. Changes, selection,
 * deletions and picture edits are reported upward through events carrying ServerID, which is only
 * set once LoadServerInfo has run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.Works;
using ZennoTo.MonitoringManager.Global;
using ZennoTo.MonitoringManager.Controls;
using System.ComponentModel;
using ElneBex;

namespace ZennoTo.MonitoringManager.UserControls
{
    /// <summary>
    /// TargetServerControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TargetServerControl : UserControl
    {
        /// <summary>
        /// Display state driven by UpdateServerActionInformation; any value other than Normal pins
        /// the outer border to its unselected look in SetServerControlSelectionStatus.
        /// </summary>
        private ServerControlStatus m_ServerControlStatus = ServerControlStatus.Normal;

        /// <summary>
        /// Selection state; it is stored even while an alert state stops it from being drawn.
        /// </summary>
        private ServerControlSelectionStatus m_ServerControlSelectionStatus = ServerControlSelectionStatus.Normal;

        /// <summary>
        /// Set only in LoadServerInfo from the server info, so it stays 0 until the control has
        /// loaded with non-null server info, and any event raised before that carries 0.
        /// </summary>
        public int ServerID { get; private set; }

        /// <summary>
        /// サーバーの設定項目が変更されたときのイベントハンドラ
        /// </summary>
        /// <param name="serverID"></param>
        public delegate void ServerSettingChangedEventHandler(int serverID);
        /// <summary>
        /// サーバー種別の変更を受けて、選択されたサーバー種別に応じたアクションの追加を行うときのイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type">現在選択されているサーバー種別</param>
        public delegate void ServerTypeActionAddingRequestEventHandler(object sender, TargetServerType type);
        /// <summary>
        /// アクションの削除を受けて、それに応じたサーバー種別に変更するよう要求するときに使用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="deleteAction"></param>
        public delegate void ServerActionDeleteRequestEventHandler(object sender, MMAction deleteAction);

        /// <summary>
        /// サーバーの設定項目が変更されたときのイベントハンドラ
        /// </summary>
        public event ServerSettingChangedEventHandler SettingChanged;
        /// <summary>
        /// サーバー種別の変更を受けて、選択されたサーバー種別に応じたアクションの追加を行うときのイベントハンドラ
        /// </summary>
        public event ServerTypeActionAddingRequestEventHandler ServerTypeActionAddingRequest;
        /// <summary>
        /// アクションの削除を受けて、それに応じたサーバー種別に変更するよう要求するときに使用
        /// </summary>
        public event ServerActionDeleteRequestEventHandler ServerActionDeleteRequest;

        /// <summary>
        /// サーバーが選択されたときのイベントハンドラ
        /// </summary>
        /// <param name="ServerID"></param>
        public delegate void CallMainWindowEventHandler(int ServerID);
        /// <summary>
        /// サーバーが選択されたときのイベント
        /// </summary>
        public event CallMainWindowEventHandler CallMainWindowRequest;

        /// <summary>
        /// このサーバーの削除が要求されたときに送るイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="serverID"></param>
        public delegate void ServerDeleteRequestEventHandler(object sender, int serverID);
        /// <summary>
        /// このサーバーの削除が要求されたときに送るイベント
        /// </summary>
        public event ServerDeleteRequestEventHandler ServerDeleteRequest;

        /// <summary>
        /// サーバー画像が変更されたときのイベントハンドラ
        /// </summary>
        /// <param name="serverPicture"></param>
        public delegate void ServerPictureChangedEventHandler(MManagerServerPicture serverPicture);
        /// <summary>
        /// サーバー画像が変更されたときのイベント
        /// </summary>
        public event ServerPictureChangedEventHandler ServerPictureChanged;

        /// <summary>
        /// コントロールの状態
        /// </summary>
        public enum ServerControlStatus
        {
            /// <summary>
            /// SetServerControlStatus only stops the alert storyboard for this value.
            /// </summary>
            Normal,
            /// <summary>
            /// Drawn with red state borders and the running alert storyboard.
            /// </summary>
            Alert,
            /// <summary>
            /// Drawn with yellow state borders and the same storyboard as Alert.
            /// </summary>
            Recovery
        }

        /// <summary>
        /// Normal draws a gray border on white and Select a black border on aqua, unless an alert
        /// state is active.
        /// </summary>
        public enum ServerControlSelectionStatus
        {
            Normal,
            Select,
        }

        //サーバー情報
        private MMTargetServer m_TargetServerInfo;
        //サーバープロパティ
        private TargetServerProperty m_TargetServerProperty;
        //サーバー画像プロパティ
        private MManagerServerPicture m_managerServerPicture;

        //アラートのストーリーボード
        private Storyboard m_AlertStoryboard;
        //子コントロールの可視状態管理
        private bool m_isActionVisible = false;

        //コントロールが読み込まれたかどうかの状態
        private bool m_isControlLoaded = false;

        /// <summary>
        /// コンストラクタ
        /// 渡されたサーバー情報を元に表示を行う
        /// </summary>
        /// <param name="targetServerInfo">読み込むサーバー情報</param>
        public TargetServerControl(MMTargetServer targetServerInfo, MManagerServerPicture managerServerPicture)
        {
            // Must run first, because every later line touches elements declared in the XAML.
            InitializeComponent();

            m_TargetServerInfo = targetServerInfo;
            // The picture settings held here are updated when the property toggle is unchecked and
            // when a custom file is chosen, and are sent out through ServerPictureChanged.
            m_managerServerPicture = managerServerPicture;
            //パネリングコントロールの格納部分の高さを最初は0に
            gridRowAction.Height = new GridLength(0);
            // Both rows are opened only through StartRowAnimation and end at Auto height once
            // their open animation completes.
            gridRowProperty.Height = new GridLength(0);

            // The containers stay collapsed until ChangeVisibleActions or
            // toggleButtonProperty_Checked makes them visible, and the close animation handlers
            // collapse them again.
            dockActionContainer.Visibility = Visibility.Collapsed;
            serverPropertiesControl.Visibility = Visibility.Collapsed;

            // Looked up once here; SetServerControlStatus starts and stops this same storyboard
            // instance.
            m_AlertStoryboard = TryFindResource("AlertStoryBoard") as Storyboard;

            // The field already holds Normal, so this call leaves at the equality check and
            // changes nothing on screen.
            SetServerControlStatus(ServerControlStatus.Normal);
        }

        /// <summary>
        /// Lets the owner read the stored selection, which can be Select even while an alert state
        /// shows the unselected look.
        /// </summary>
        public ServerControlSelectionStatus GetNowServerControlSelectionStatus()
        {
            return m_ServerControlSelectionStatus;
        }

        /// <summary>
        /// 選択状態に応じてコントロールの表示を設定する
        /// </summary>
        public void SetServerControlSelectionStatus(ServerControlSelectionStatus status)
        {
            // Returning on an unchanged value avoids replacing the brushes on every repeated call.
            if (m_ServerControlSelectionStatus == status)
            {
                return;
            }
            m_ServerControlSelectionStatus = status;

            // While Alert or Recovery is shown, the new value is still stored but the border is
            // always drawn gray on white; for example asking for Select during Alert stores Select
            // and keeps the gray look.
            if (m_ServerControlStatus != ServerControlStatus.Normal)
            {
                this.borderAround.BorderThickness = new Thickness(1.0);
                this.borderAround.BorderBrush = new SolidColorBrush(Colors.Gray);
                this.borderBackground.Background = new SolidColorBrush(Colors.White);
                return;
            }

            switch (status)
            {
                case ServerControlSelectionStatus.Normal:
                    this.borderAround.BorderThickness = new Thickness(1.0);
                    this.borderAround.BorderBrush = new SolidColorBrush(Colors.Gray);
                    this.borderBackground.Background = new SolidColorBrush(Colors.White);
                    break;
                case ServerControlSelectionStatus.Select:
                    // Select leaves BorderThickness as it was and changes only the colours.
                    this.borderAround.BorderBrush = new SolidColorBrush(Colors.Black);
                    this.borderBackground.Background = new SolidColorBrush(Colors.Aqua);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 表示上のサーバーコントロールのステータスを設定
        /// </summary>
        /// <param name="status"></param>
        public void SetServerControlStatus(ServerControlStatus status)
        {
            // The same value means nothing to do, so the storyboard is not restarted on every
            // result update that keeps the same state.
            if (m_ServerControlStatus == status)
            {
                return;
            }
            m_ServerControlStatus = status;

            switch (status)
            {
                // Returning to Normal only stops the storyboard; the state border brushes keep the
                // red or yellow last set.
                case ServerControlStatus.Normal:
                    m_AlertStoryboard.Stop();
                    break;
                case ServerControlStatus.Alert:
                    // The new status is stored before this call, so a selected control drops to
                    // Normal selection and is drawn through the gray, unselected branch.
                    SetServerControlSelectionStatus(ServerControlSelectionStatus.Normal);
                    this.borderAroundState.BorderBrush = new SolidColorBrush(Colors.Red);
                    this.borderBackgroundState.Background = new SolidColorBrush(Colors.Red);
                    m_AlertStoryboard.Begin();
                    break;
                case ServerControlStatus.Recovery:
                    SetServerControlSelectionStatus(ServerControlSelectionStatus.Normal);
                    this.borderAroundState.BorderBrush = new SolidColorBrush(Colors.Yellow);
                    this.borderBackgroundState.Background = new SolidColorBrush(Colors.Yellow);
                    m_AlertStoryboard.Begin();
                    break;
                default:
                    m_AlertStoryboard.Stop();

                    break;
            }
        }

        /// <summary>
        /// ロード完了時に呼ばれる　このコントロールの具体的な処置はここで行われる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This handler is where the control's content is built; the constructor only prepared
            // the layout.
            App.g_log.Write(LogLevel.DEBUG, "TargetServerControl Loaded.", "TargetServerControl::UserControl_Loaded");
            // If WPF raises Loaded again, for example after the control is re-added to the visual
            // tree, this reruns and rebuilds the action list from m_TargetServerInfo.
            LoadServerInfo();
            // Set after loading so serverProp_PropertyChanged ignores notifications raised while
            // the editor is being filled.
            m_isControlLoaded = true;
        }

        /// <summary>
        /// サーバー情報データを格納する
        /// </summary>
        /// <param name="serverInfo"></param>
        public void UpdateServerInfo(MMTargetServer serverInfo)
        {
            // Only swaps the stored object; the screen is not refreshed until UpdateResult or a
            // later load.
            m_TargetServerInfo = serverInfo;
        }
        /// <summary>
        /// 結果の格納と再度表示
        /// サーバー情報は更新しない
        /// </summary>
        /// <param name="result"></param>
        public void UpdateResult(Interop.ResultGeneral result)
        {
            // The status line and alert state are recomputed from the stored server info, not from
            // the result passed in.
            UpdateServerActionInformation();

            //実行したアクションを表示しているコントロールを見つけて、その表示を更新する
            foreach (ActionControl control in dockActionContainer.Children)
            {
                // Matching is by action name, and every control with that name is updated, not
                // just the first.
                if (control.ServerActionSetting.Name == result.ActionName)
                {
                    control.UpdateResultStatus(result, true);
                }
            }
        }

        /// <summary>
        /// Returns the picture settings object this control holds and edits.
        /// </summary>
        public MManagerServerPicture GetMManagerServerPicture()
        {
            return m_managerServerPicture;
        }

        /// <summary>
        /// アクションを追加する
        /// </summary>
        /// <param name="serverInfo"></param>
        /// <param name="action"></param>
        public void AddAction(MMTargetServer serverInfo, MMAction action)
        {
            // The server object is replaced first so ChangeVisibleActions and StartRowAnimation
            // see the new action count.
            m_TargetServerInfo = serverInfo;
            // Actions added here are opened straight away for editing, unlike those built by
            // LoadServerInfo.
            AddActionControl(action, null, true);
        }

        /// <summary>
        /// アクションを表示するコントロールを追加する
        /// </summary>
        /// <param name="action"></param>
        /// <param name="result"></param>
        /// <param name="openControl"></param>
        private void AddActionControl(MMAction action, Interop.ResultGeneral result, bool openControl)
        {
            // One ActionControl per action; it holds the editing of that action until
            // GetTargetServerInfo reads it back.
            ActionControl emptyControl = new ActionControl();

            emptyControl.ServerActionSetting = action;
            // Child edits come back through actionControl_SettingChanged, which re-raises them as
            // this control's SettingChanged with ServerID.
            emptyControl.SettingChanged += new ManagerGlobal.ActionSettingChangedEventHandler(actionControl_SettingChanged);
            // Deletion requests from the child are handled by actionControl_SettingDeleteRequest,
            // which removes the child and tells the owner.
            emptyControl.SettingDeleteRequest += new ActionControl.SettingDeleteRequestEventHandler(actionControl_SettingDeleteRequest);

            // The result may be null, both from AddAction and for actions that have no recorded
            // result yet.
            emptyControl.UpdateResultStatus(result, true);

            // Docking each child to the top stacks the controls in the order they are added, which
            // is the order GetTargetServerInfo later saves.
            DockPanel.SetDock(emptyControl, Dock.Top);
            dockActionContainer.Children.Add(emptyControl);

            if (openControl) emptyControl.OpenActionSetting();
        }

        /// <summary>
        /// Turns the parameterless child notification into one carrying this server's ID.
        /// </summary>
        private void actionControl_SettingChanged()
        {
            if (SettingChanged != null)
            {
                SettingChanged(ServerID);
            }
        }

        /// <summary>
        /// サーバーの情報の編集
        /// </summary>
        private void UpdateServerActionInformation()
        {
            // ManagerGlobal.GetAlertStatus derives the status text, the last update text and the
            // alert and recovery flags from the server info.
            ManagerGlobal.AlertStatus info = ManagerGlobal.GetAlertStatus(m_TargetServerInfo);

            textStatus.Text = info.Status;
            // Red text only in alert mode; recovery keeps black text.
            textStatus.Foreground = new SolidColorBrush(info.AlertMode ? Colors.Red : Colors.Black);
            textLastupdate.Text = info.LastUpdate;

            //空の場合非表示
            textStatus.Visibility = (info.Status == string.Empty) ? Visibility.Collapsed : Visibility.Visible;

            //書き込むのはここだけ
            if (info.AlertMode)
            {
                // Alert takes precedence over Recovery when both flags are set.
                SetServerControlStatus(ServerControlStatus.Alert);
            }
            else if (info.RecoveryMode)
            {
                SetServerControlStatus(ServerControlStatus.Recovery);
            }
            else
            {
                // With neither flag, SetServerControlStatus stops the storyboard if an alert state
                // was showing.
                SetServerControlStatus(ServerControlStatus.Normal);
            }
        }

        /// <summary>
        /// サーバー情報の読み込み
        /// サーバー情報のTargetServerInfo内のサーバーコントロールを読み込みコントロールを貼り付ける
        /// </summary>
        private void LoadServerInfo()
        {
            App.g_log.Write(LogLevel.DEBUG, "Start LoadServerInfo.", "TargetServerControl::LoadServerInfo");
            // Without server info nothing is drawn, ServerID stays 0 and m_TargetServerProperty
            // stays null.
            if (m_TargetServerInfo == null)
            {
                return;
            }

            // Any exception in the steps below shows a warning and is logged, leaving whatever was
            // already built on screen.
            try
            {
                //ServerIDの受け渡し
                ServerID = m_TargetServerInfo.ServerID;

                //タイトル名の受け渡し
                this.textServer.Text = m_TargetServerInfo.Name;
                //画像の受け渡し  場所はここ
                if (m_managerServerPicture.Type == MManagerServerPicture.PictureType.Selection)
                {
                    // For default pictures, PictureNumber is used directly as the combo index
                    // (items 0 to 10). Setting it raises SelectionChanged, which loads the image.
                    comboServerImage.SelectedIndex = m_managerServerPicture.PictureNumber;
                }
                else
                {
                    // The custom image is loaded into imageControlCustom first, so that selecting
                    // the last item lets comboServerImage_SelectionChanged copy it into
                    // imageControl.
                    imageControlCustom.Source = App.g_ManagerMain.GetBitmapImageFromPictureInfo(m_managerServerPicture);
                    // The last combo item stands for the custom picture; PictureNumber is not used
                    // for this type.
                    comboServerImage.SelectedIndex = comboServerImage.Items.Count - 1;
                }
                //アラート状態などの読み込み
                UpdateServerActionInformation();

                //サーバーに貼り付いているアクションを画面に貼り付ける
                dockActionContainer.Children.Clear();
                  
                // Recomputed for each action in both passes below.
                bool isFailer = false;
                Interop.ResultGeneral result;

                //まず失敗したアクションの表示
                foreach (MMAction action in m_TargetServerInfo.ActionList)
                {
                    // Two passes over the same list put failed actions on top: with actions A
                    // succeeded, B completely failed and C without a result, the first pass adds B
                    // and the second adds A then C.
                    isFailer = false;
                    // A missing result (null) is treated as not failed.
                    result = m_TargetServerInfo.GetActionResult(action.Name);
                    if (result != null)
                    {
                        if (result.Response == ActionResultType.CompleteFailure)
                        {
                            isFailer = true;
                        }
                    }
                    if (isFailer) //失敗なら表示
                    {
                        // Failed actions are added closed, like all actions built here.
                        AddActionControl(action, result, false);
                    }
                }
                //抜けたのを表示
                foreach (MMAction action in m_TargetServerInfo.ActionList)
                {
                    // The second pass applies the opposite test and adds the actions the first
                    // pass skipped.
                    isFailer = false;
                    result = m_TargetServerInfo.GetActionResult(action.Name);
                    if (result != null)
                    {
                        if (result.Response == ActionResultType.CompleteFailure)
                        {
                            isFailer = true;
                        }
                    }
                    if (!isFailer) //成功なら表示
                    {
                        AddActionControl(action, result, false);
                    }
                }

                //サーバーのプロパティを自分で作る。
                m_TargetServerProperty = new TargetServerProperty();
                // The editor works on this separate copy, so edits reach m_TargetServerInfo only
                // when GetTargetServerInfo validates and copies them back.
                m_TargetServerProperty.ServerID = m_TargetServerInfo.ServerID;
                m_TargetServerProperty.Name = m_TargetServerInfo.Name;
                m_TargetServerProperty.IPAddress = m_TargetServerInfo.IPAddress;
                m_TargetServerProperty.IPAddressType = m_TargetServerInfo.IPAddressType;
                m_TargetServerProperty.Port = m_TargetServerInfo.Port;
                m_TargetServerProperty.Type = m_TargetServerInfo.Type;
                m_TargetServerProperty.OSType = m_TargetServerInfo.OSType;
                // The stored wait time is in milliseconds and the editor shows seconds, for
                // example 30000 becomes 30; GetTargetServerInfo multiplies by 1000 again.
                m_TargetServerProperty.RebootWaitingTime = m_TargetServerInfo.RebootWaitingTime / 1000;

                // This is the object serverPropertiesControl_Loaded later subscribes to for change
                // notifications.
                serverPropertiesControl.TargetServerInfo = m_TargetServerProperty;

                //プロパティのロードが終わったらハンドラを貼る
                serverPropertiesControl.Loaded += new RoutedEventHandler(serverPropertiesControl_Loaded);

                //溜まった画面の処理を行う
                System.Windows.Forms.Application.DoEvents();

                App.g_log.Write(LogLevel.DEBUG, "Exit LoadServerInfo.", "TargetServerControl::LoadServerInfo");
            }
            catch (Exception e)
            {
                // The user sees the exception message and the method returns normally.
                MessageBox.Show("サーバー情報の表示に失敗しました。\r\n" + e.Message, "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Warning);
                App.g_log.Write(LogLevel.ERROR, e.Message, "MainWindow:LoadServerInfo");
            }
        }

        /// <summary>
        /// 現在のサーバーコントロールの情報を取得できれば取得して山判定、出来なければnullを返す
        /// </summary>
        /// <returns></returns>
        public MMTargetServer GetTargetServerInfo()
        {
            // Validation reads whatever property object the editor currently holds, normally the
            // copy made in LoadServerInfo.
            TargetServerProperty serverProperty = serverPropertiesControl.TargetServerInfo;

            InputChecker checker = new InputChecker();

            //サーバー名の入力検査　HTMLタグのチェックのためこちらでもチェック
            if (!checker.CheckServerName(serverProperty.Name.Trim(),false))
            {
                // The message lists the characters CheckServerName rejects, taken from
                // checker.INVALID_STRING_SERVER.
                MessageBox.Show(string.Format("[{0}]\r\n{1}\r\n{2}", serverProperty.Name.Trim(), "サーバー名が正しくありません。以下の文字は使用できません。", checker.INVALID_STRING_SERVER), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
                // A null return means the input is rejected; each check in this region returns
                // before anything is written to m_TargetServerInfo.
                return null;
            }

            #region 各プロパティの入力検査。。。まずは数値等(サーバー名の検査はせずに数値入力、ドメイン名以外はnullで)
            
                // Checks run in a fixed order (name, address, port format, port range, port change
                // confirmation, wait time) and only the first failure is reported.
                if (!checker.CheckIPAddress(serverProperty.IPAddress.Trim(), true))
                {
                    MessageBox.Show(string.Format("[{0}]\r\n{1}", serverProperty.Name.Trim(), "IPアドレスが正しくありません。"), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                // The port is turned into text so the same numeric checker used for typed input
                // can be applied.
                if (!checker.CheckNumeric(serverProperty.Port.ToString(), false))
                {
                    MessageBox.Show(string.Format("[{0}]\r\n{1}", serverProperty.Name.Trim(), "ポート番号が正しくありません。"), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                // Ports outside 1 to 65535 are rejected, for example 0 or 70000.
                if (serverProperty.Port <= 0 || serverProperty.Port > 65535)
                {
                    MessageBox.Show(string.Format("[{0}]\r\nポート番号が正しくありません。\r\n1～65535の数字を入力してください。", serverProperty.Name.Trim()), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
                //ポート番号が以前と違った場合警告する
                if (m_TargetServerInfo.Port != serverProperty.Port)
                {
                    // A changed port needs the user's confirmation; the comparison is against the
                    // stored port, so if a later check fails the question is asked again on the
                    // next call.
                    if (MessageBox.Show(string.Format("[{0}]\r\nポート番号の変更には、Watchdogサービスと\r\nWatchdog Passiveサービスの再起動が必要です。\r\n変更してよろしいですか？\r\n\r\n変更する場合、Watchdogサービスがインストールされている端末および {0} で、OSまたは各サービスの再起動を行ってください。", serverProperty.Name.Trim()), "ZennoTo", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // Answering No puts the stored port back into the editor and rejects the
                        // whole save.
                        serverProperty.Port = m_TargetServerInfo.Port;
                        return null;
                    }
                }
                // The wait time is checked in seconds, as typed.
                if (!checker.CheckNumeric(serverProperty.RebootWaitingTime.ToString(), false))
                {
                    MessageBox.Show(string.Format("[{0}]\r\n{1}", serverProperty.Name.Trim(), "再起動待機時間が正しくありません。"), "ZennoTo", MessageBoxButton.OK, MessageBoxImage.Information);
                    return null;
                }
            
            #endregion

            App.g_log.Write(LogLevel.DEBUG, string.Format("GetTargetServerInfo: name:{0} ip:{1} port:{2} type:{3} time:{4}",serverProperty.Name,serverProperty.IPAddress,serverProperty.Port,serverProperty.Type.ToString(),serverProperty.RebootWaitingTime.ToString()), "TargetServerControl::GetTargetServerInfo");
            //主要な情報の取得
            m_TargetServerInfo.Name = serverProperty.Name;
            // The server-level values are copied in before the actions are checked, so a rejection
            // by an action control below returns null after these fields have already changed.
            m_TargetServerInfo.IPAddress = serverProperty.IPAddress;
            m_TargetServerInfo.IPAddressType = serverProperty.IPAddressType;
            m_TargetServerInfo.Port = serverProperty.Port;
            m_TargetServerInfo.Type = serverProperty.Type;
            m_TargetServerInfo.OSType = serverProperty.OSType;
            // Seconds back to milliseconds, for example 30 becomes 30000.
            m_TargetServerInfo.RebootWaitingTime = serverProperty.RebootWaitingTime * 1000;

            // Every child is validated before ActionList is cleared, so a failing action leaves
            // the stored list as it was.
            foreach (ActionControl actionControl in dockActionContainer.Children)
            {
                MMAction actionSetting = null;
                // A true result means the child found invalid input.
                if (actionControl.GetActionSettingAndJudgeHavingFailedInput(out actionSetting))
                {
                    return null;
                }
            }

            // The list is rebuilt from the children in display order, so the saved order is the
            // order on screen, with failed actions first after a load.
            m_TargetServerInfo.ActionList.Clear();

            foreach (ActionControl actionControl in dockActionContainer.Children)
            {
                MMAction actionSetting = null;
                // The return value is not checked again because the first loop already accepted
                // every child.
                actionControl.GetActionSettingAndJudgeHavingFailedInput(out actionSetting);
                m_TargetServerInfo.ActionList.Add(actionSetting);
            }

            App.g_log.Write(LogLevel.DEBUG, "GetTargetServerInfo suceeded.", "TargetServerControl::GetTargetServerInfo");

            // Returns the same server object this control holds, now updated.
            return m_TargetServerInfo;
        }

        /// <summary>
        /// プロパティを開く
        /// </summary>
        public void OpenServerProperty()
        {
            //一回だけ開きますよ
            if (toggleButtonProperty.IsChecked == false)
            {
                // Setting IsChecked raises toggleButtonProperty_Checked, which opens the property
                // row and closes the actions; if it was already checked only the border animation
                // below runs.
                toggleButtonProperty.IsChecked = true;
            }

            //枠のアニメーションを始める
            serverPropertiesControl.StartAroundBorderAnimation();
        }

        /// <summary>
        /// アクションメニューを開く
        /// </summary>
        public void OpenActionControls()
        {
            //開いていないなら開く
            if (!m_isActionVisible)
            {
                // ChangeVisibleActions(true) also unchecks the property toggle, so opening the
                // actions closes the property editor.
                ChangeVisibleActions(true);
            }
        }

        /// <summary>
        /// 各コントロールを閉じる
        /// </summary>
        public void CloseControls()
        {
            if (m_isActionVisible)
            {
                ChangeVisibleActions(false);
            }
            if (toggleButtonProperty.IsChecked == true)
            {
                // Unchecking runs toggleButtonProperty_Unchecked, which saves the picture choice
                // and raises ServerPictureChanged.
                toggleButtonProperty.IsChecked = false;
            }
        }

        /// <summary>
        /// アクションコントロールが開いているのか教えて上げるよ
        /// </summary>
        /// <returns></returns>
        public bool IsOpenActionControl()
        {
            // Reflects the last state set by ChangeVisibleActions, which stays false for a server
            // without actions.
            return m_isActionVisible;
        }

        #region プロパティ関連

        /// <summary>
        /// プロパティが押された時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleButtonProperty_Checked(object sender, RoutedEventArgs e)
        {
            //サーバー画像管理用コンボボックスを表示
            comboServerImage.Visibility = Visibility.Visible;
            // The image column widens from 70 to 85 while the combo box is shown and returns to 70
            // on Unchecked.
            gridColumnImage.Width = new GridLength(85);

            //プロパティコントロールを格納したグリッドロウの高さの変更
            serverPropertiesControl.Visibility = Visibility.Visible;
            // 212 pixels is also the fixed height the close animation starts from; once open, the
            // completion handler switches the row to Auto.
            StartRowAnimation(gridRowProperty, 212);
            //ほかのコントロールは閉じる
            ChangeVisibleActions(false);
            //サーバー名横のボタンのツールチップの変更
            toggleButtonProperty.ToolTip = "サーバーの設定を折りたたみます。";
        }

        /// <summary>
        /// プロパティが閉じられた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleButtonProperty_Unchecked(object sender, RoutedEventArgs e)
        {
            //サーバー画像管理用コンボボックスを非表示
            comboServerImage.Visibility = Visibility.Collapsed;
            //画像の情報を保存して、送信
            m_managerServerPicture.TargetServerID = ServerID;
            // The last combo item is the custom picture and any other index a built-in one; with N
            // items, index N minus 1 gives Custom.
            m_managerServerPicture.Type = comboServerImage.SelectedIndex == comboServerImage.Items.Count - 1 ? MManagerServerPicture.PictureType.Custom : MManagerServerPicture.PictureType.Selection;
            // The raw index is stored even for Custom, where LoadServerInfo ignores it and selects
            // the last item instead.
            m_managerServerPicture.PictureNumber = comboServerImage.SelectedIndex;

            // Raised on every close of the property editor, whether or not the picture changed.
            if (ServerPictureChanged != null)
            {
                ServerPictureChanged(m_managerServerPicture);
            }

            gridColumnImage.Width = new GridLength(70);
            //プロパティコントロールを格納したグリッドロウの高さの変更
            StartRowAnimation(gridRowProperty, 0);
            //サーバー名横のボタンのツールチップの変更
            toggleButtonProperty.ToolTip = "サーバーの設定を展開します。";
        }

        // 高さを変えるアニメーション
        private void StartRowAnimation(RowDefinition row, int height)
        {
            // FillBehavior.Stop drops the animated value when the animation ends, so the Completed
            // handlers below must set the final row height or the row would fall back to its
            // earlier value.
            GridLengthAnimation animation = new GridLengthAnimation();
            // 途中で変更された場合は止める
            animation.FillBehavior = FillBehavior.Stop;
            // ToはDouble型にキャスト
            animation.To = height;
            // Both rows open and close over 300 ms.
            animation.Duration = TimeSpan.FromMilliseconds(300);

            // Close時
            if (height == 0)
            {
                // The row is identified by its XAML name, so any row not named gridRowAction is
                // treated as the property row; closing starts the action row from 70 pixels per
                // action, for example 3 actions give 210, the same figure ChangeVisibleActions
                // opens to.
                if (row.Name == "gridRowAction")
                {
                    // 既に閉じていたら何もしない
                    if (gridRowAction.Height.Value != 0)
                    {
                        //高さを一回決めないと動かないから
                        gridRowAction.Height = new GridLength((m_TargetServerInfo.ActionList.Count * 70));
                        // When the row is already closed no handler is attached, so the animation
                        // runs from 0 to 0 and nothing is collapsed again.
                        animation.Completed += gridActionLengthAnimation_Close_Completed;
                    }
                }
                else
                {
                    if (this.gridRowProperty.Height.Value != 0)
                    {
                        // An Auto row has no pixel value to animate from, so the open property row
                        // is fixed at 212 first.
                        gridRowProperty.Height = new GridLength(212);
                        animation.Completed += gridPropertyLengthAnimation_Close_Completed;
                    }
                }
            }
            // Open時
            else
            {
                // Open completion switches the row to Auto so it follows the size of its content
                // afterwards, such as when an action is added.
                if (row.Name == "gridRowAction") animation.Completed += gridActionLengthAnimation_Open_Completed;
                else animation.Completed += gridPropertyLengthAnimation_Open_Completed;
            }

            // 行の高さのアニメーションを開始する
            row.BeginAnimation(RowDefinition.HeightProperty, animation);
        }

        // 高さを変えるアニメーションが完了した
        void gridPropertyLengthAnimation_Close_Completed(object sender, EventArgs e)
        {
            // 閉じたら高さを 0 にする
            this.gridRowProperty.Height = new GridLength(0);
            //結果を表示するコントロールの非表示化
            serverPropertiesControl.Visibility = Visibility.Collapsed;
        }

        // 高さを変えるアニメーションが完了した
        void gridActionLengthAnimation_Close_Completed(object sender, EventArgs e)
        {
            // 閉じたら高さを 0 にする
            this.gridRowAction.Height = new GridLength(0);
            //結果を表示するコントロールの非表示化
            dockActionContainer.Visibility = Visibility.Collapsed;
        }

        // 高さを変えるアニメーションが完了した（自動伸長を設定する）
        void gridPropertyLengthAnimation_Open_Completed(object sender, EventArgs e)
        {
            // 開いたら高さを自動にしておく
            this.gridRowProperty.Height = new GridLength(0, GridUnitType.Auto);
        }

        // 高さを変えるアニメーションが完了した（自動伸長を設定する）
        void gridActionLengthAnimation_Open_Completed(object sender, EventArgs e)
        {
            // 開いたら高さを自動にしておく
            this.gridRowAction.Height = new GridLength(0, GridUnitType.Auto);
        }

        #endregion

        /// <summary>
        /// サーバーが左クリックされたとき = サーバーが選択対象になった時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServerProperty_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click while unselected selects the server and notifies the main window; every
            // click toggles the action panel.
            if (m_ServerControlSelectionStatus != ServerControlSelectionStatus.Select)
            {
                SetServerControlSelectionStatus(ServerControlSelectionStatus.Select);
                if (CallMainWindowRequest != null)
                {
                    CallMainWindowRequest(ServerID);
                }
            }
            // With no actions this toggle does nothing, as ChangeVisibleActions returns first.
            ChangeVisibleActions(!m_isActionVisible);
        }
        /// <summary>
        /// サーバーのアクションをパネルのように開いたり閉じたり
        /// </summary>
        /// <param name="isShow"></param>
        private void ChangeVisibleActions(bool isShow)
        {
            // An empty action list leaves m_isActionVisible unchanged, so there is no panel to
            // open or close.
            if (m_TargetServerInfo.ActionList.Count <= 0)
            {
                return;
            }
            // Stored before the animation starts, so IsOpenActionControl reports the target state
            // while the row is still moving.
            m_isActionVisible = isShow;

            if (isShow)
            {
                // The open height is 70 pixels per action, for example 4 actions animate to 280.
                int actionCount = m_TargetServerInfo.ActionList.Count;
                //プロパティコントロールを閉じる
                toggleButtonProperty.IsChecked = false;

                // The container must be visible before it grows; the close completion handler
                // collapses it again.
                dockActionContainer.Visibility = Visibility.Visible;
                StartRowAnimation(gridRowAction, actionCount * 70);
            }
            else
            {
                // The row starts closing, then every child's settings panel is closed so the list
                // reopens collapsed.
                StartRowAnimation(gridRowAction, 0);

                //各アクションを閉じる
                foreach (ActionControl controls in dockActionContainer.Children)
                {
                    controls.CloseActionSetting();
                }
            }
        }

        #region サーバー設定のハンドラ

        /// <summary>
        /// プロパティに設定項目が追加された時にはこのメソッドが呼び出されたことにする
        /// サーバーの種別が変更された際に、選択された種別に応じたアクションを増やすハンドラを呼び出す
        /// </summary>
        /// <param name="type"></param>
        void serverPropertiesControl_ServerTypeChanged(TargetServerType type)
        {
            //ほかのアクションがないこと　かつ　タイプが決まっていること
            if (m_TargetServerInfo.ActionList.Count == 0 && type != TargetServerType.None)
            {
                // The question is asked only for a server with no actions and a chosen type, so
                // changing the type of a server that already has actions adds nothing.
                if (MessageBox.Show("サーバー種別に応じたアクションを追加しますか？","ZennoTo",MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The owner adds the actions; this control only asks.
                    OnServerTypeActionAddingRequest(this, type);
                }
            }
        }

        /// <summary>
        /// サーバー種別が変更された際、選択されたサーバー種別に応じたアクションの追加を要求する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        protected virtual void OnServerTypeActionAddingRequest(object sender, TargetServerType type)
        {
            if (ServerTypeActionAddingRequest != null)
            {
                // Passes this control as sender, whatever sender was given to the method.
                ServerTypeActionAddingRequest(this, type);
            }
        }

        /// <summary>
        /// サーバーの右クリック表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServerProperty_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // A new one-item menu is built on each right-click.
                ContextMenu popMenu = new ContextMenu();
                MenuItem deleteServer = new MenuItem(){Header="このサーバーを削除する"};
                deleteServer.Click += new RoutedEventHandler(MenuDeleteServer_Click);
                popMenu.Items.Add(deleteServer);
                // Opening it directly shows it without assigning it to the control; any exception
                // while building it is swallowed.
                popMenu.IsOpen = true;
            }
            catch
            {

            }
        }
        /// <summary>
        /// サーバー削除ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuDeleteServer_Click(object sender, RoutedEventArgs e)
        {
            if (ServerDeleteRequest != null)
            {
                // Removing the server is left to the event's subscribers.
                ServerDeleteRequest(this, this.ServerID);
            }
        }
        #endregion

        #region 子コントロールのハンドラ

        /// <summary>
        /// アクションが削除された時
        /// </summary>
        /// <param name="deleteAction"></param>
        void actionControl_SettingDeleteRequest(MMAction deleteAction)
        {
            App.g_log.Write(LogLevel.DEBUG, "Receive SettingDeleteRequest.", "TargetServerControl::actionControl_SettingDeleteRequest");

            // Only the first child with the deleted action's ActionID is removed.
            for(int i = 0;i<dockActionContainer.Children.Count;i++)
            {
                ActionControl control = dockActionContainer.Children[i] as ActionControl;
                if (control.ActionID == deleteAction.ActionID)
                {
                    dockActionContainer.Children.RemoveAt(i);
                    break;
                }
            }
            // The owner is told even if no child matched; m_TargetServerInfo.ActionList is not
            // changed here.
            OnServerActionDeleteRequest(deleteAction);
        }

        /// <summary>
        /// 削除したアクションを伝える
        /// </summary>
        /// <param name="deleteAction"></param>
        protected virtual void OnServerActionDeleteRequest(MMAction deleteAction)
        {
            App.g_log.Write(LogLevel.DEBUG, "Receive OnServerActionDeleteRequest.", "TargetServerControl::OnServerActionDeleteRequest");
            if (ServerActionDeleteRequest != null)
            {
                ServerActionDeleteRequest(this, deleteAction);
            }
        }

        /// <summary>
        /// サーバープロパティのロードが終わったら呼ばれる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void serverPropertiesControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes to the copy built in LoadServerInfo, so notifications begin once the
            // editor has loaded.
            m_TargetServerProperty.PropertyChanged += new PropertyChangedEventHandler(serverProp_PropertyChanged);
        }

        /// <summary>
        /// サーバープロパティが書き換わったときに書き換わる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void serverProp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //まだ読み込み中なら無視(必要ないかもしれないけど)
            if (!m_isControlLoaded)
            {
                // Before Loaded has finished, changes are ignored.
                return;
            }

            //元から文字がないところは書かない
            if (this.textServer.Text.Length <= 0)
            {
                // An empty title is left empty and no SettingChanged is raised.
                return;
            }
            //名前部分。ここが変わったら書き換える
            if (this.textServer.Text != m_TargetServerProperty.Name)
            {
                // Only the name is mirrored into the title; other properties just trigger the
                // event below.
                this.textServer.Text = m_TargetServerProperty.Name;
            }
            if (SettingChanged != null)
            {
                // Raised for every property change after loading, not only for the name.
                SettingChanged(ServerID);
            }
        }

        #endregion

        /// <summary>
        /// 画像が選択されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboServerImage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null when nothing is selected, which the check below skips.
                ComboBoxItem item = (ComboBoxItem)comboServerImage.SelectedItem;
                if(item != null)
                {
                    // The custom entry is recognised by its XAML name rather than its position.
                    if (item.Name == "itemCustom")
                    {
                        // The custom image must already be in imageControlCustom, which
                        // LoadServerInfo and buttonImageCustom_Click set before selecting this
                        // item.
                        imageControl.Source = imageControlCustom.Source;
                    }
                    else
                    {
                        // Built-in pictures are looked up by combo index.
                        imageControl.Source = App.g_ManagerMain.GetBitmapImageFromPictureNumber(comboServerImage.SelectedIndex);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// ローカルの画像を選択する時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonImageCustom_Click(object sender, RoutedEventArgs e)
        {
            // Stays empty when the dialog is cancelled or fails, which skips the update below.
            string imagePath = string.Empty;

            // The WinForms dialog is disposed when the using block ends.
            using (System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog())
            {
                try
                {
                    ofd.Title = "サーバー画像の選択";
                    ofd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    ofd.FileName = "";
                    // Only bmp, jpg, png and gif files are offered.
                    ofd.Filter = "イメージ ファイル|*.bmp;*.jpg;*.png;*.gif;";
                    ofd.RestoreDirectory = true;

                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        imagePath = ofd.FileName;
                    }
                }
                catch(Exception exc)
                {
                    App.g_log.Write(LogLevel.ERROR, string.Format("Error : {0}", exc.ToString()), "TargetServerControl::buttonImageCustom_Click");
                }
            }

            try
            {
                if (imagePath != string.Empty)
                {
                    //画像パスの保存
                    m_managerServerPicture.PicturePath = imagePath;
                    // The path is stored in the picture settings right away, but the picture type
                    // is recorded only when the property toggle is unchecked.
                    this.imageControlCustom.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(m_managerServerPicture.PicturePath));
                    //カスタム画像に選択
                    this.comboServerImage.SelectedIndex = comboServerImage.Items.Count - 1;
                }
            }
            catch(Exception x)
            {
                // If the file cannot be loaded the error is logged and the image controls keep
                // their previous source.
                App.g_log.Write(LogLevel.ERROR, string.Format("Error2 : {0}", x.ToString()), "TargetServerControl::buttonImageCustom_Click");
            }
        }
    }
}

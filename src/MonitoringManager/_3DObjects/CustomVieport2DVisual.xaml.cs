/*
 * Shows one server's face in the 3D scene: its picture, its name and a row of 24 by 24 icons, one
 * per action, each carrying a ResultRowControl as its tooltip with the latest status text and
 * update time. The constructor sets the picture, then ReloadSettings rebuilds the icons from the
 * server's ActionList and fills in results the server already holds. Later, UpdateActionResult
 * finds icons by action name, updates their tooltips and status, and blinks the outer border while
 * the server's result list is in alert; DeleteSetting finds an icon by ActionID instead.
 * SetResultRow relies on every icon's ToolTip being the ResultRowControl that AddNewSetting put
 * there.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ZennoTo.BaseComponents;
using ZennoTo.Interop;
using ZennoTo.MonitoringManager.Configuration;
using ZennoTo.MonitoringManager.Controls;
using ZennoTo.MonitoringManager.Global;

namespace ZennoTo.MonitoringManager._3DObjects
{
    /// <summary>
    /// 3D空間上のサーバーの表面（サーバー画像、サーバー名、アクション一覧）を表示するコントロールです.
    /// </summary>
    public partial class CustomVieport2DVisual : UserControl
    {
        /// <summary>
        /// インスタンスの初期化を行います.
        /// </summary>
        public CustomVieport2DVisual(MMTargetServer targetServer, MManagerServerPicture serverPicture)
        {
            InitializeComponent();

            UpdatePictureInfo(serverPicture);
            ReloadSettings(targetServer);
        }

        #region public

        /// <summary>
        /// サーバーの画像を更新する.
        /// </summary>
        public void UpdatePictureInfo(MManagerServerPicture serverPicture)
        {
            // 画像データを読み込む
            BitmapImage serverBitmapImage = App.g_ManagerMain.GetBitmapImageFromPictureInfo(serverPicture);
            // A null image leaves the previous picture in place.
            if (serverBitmapImage != null)
            {
                imageServer.Source = serverBitmapImage;
            }
        }

        /// <summary>
        /// サーバー名を設定する.
        /// </summary>
        public void SetViewName(string name)
        {
            textName.Text = name;
        }

        /// <summary>
        /// サーバーの設定からサーバー名とアクション一覧を表示し直す.
        /// </summary>
        public void ReloadSettings(MMTargetServer targetServer)
        {
            // Level 3 is LogLevel.WARN, so this line is written whenever the configured level is
            // WARN or higher.
            App.g_log.Write(3, string.Format("Start ReloadSettings. server={0}", targetServer.Name), "CustomVieport2DVisual::ReloadSettings");
            SetViewName(targetServer.Name);

            // Clearing first makes a reload replace the icons instead of appending a second set.
            settingsContainer.Children.Clear();
            foreach (MMAction action in targetServer.ActionList)
            {
                AddNewSetting(action);

                // 最新の実行結果があればステータス文字列を表示する
                ResultGeneral result = targetServer.GetActionResult(action.Name);
                if (result != null)
                {
                    // AddNewSetting has just appended this action's icon, so the last child is the
                    // one whose tooltip receives the result.
                    SetResultRow((SettingImageControl)settingsContainer.Children[settingsContainer.Children.Count - 1], result);
                }
            }
        }

        /// <summary>
        /// アクションのアイコンを追加する.
        /// </summary>
        public void AddNewSetting(MMAction action)
        {
            ResultRowControl.ImageType imageType = GetImageType(action.Type);

            // アイコンにカーソルを合わせると、アクションの最新の結果を表示する
            ResultRowControl resultRow = new ResultRowControl();
            resultRow.SelectionImage = imageType;
            resultRow.SetImage(imageType);
            // Placeholder text until SetResultRow writes a result for this action.
            resultRow.textStatus.Text = ManagerGlobal.ACTION_STATUS_NO_RESULT;

            SettingImageControl setting = new SettingImageControl();
            setting.Width = 24;
            setting.Height = 24;
            // Both are copied so that UpdateActionResult can match icons by name and DeleteSetting
            // by ID.
            setting.ActionName = action.Name;
            setting.ActionID = action.ActionID;
            // The icon shows the same image the tooltip row chose for this action type.
            setting.Source = resultRow.imageControl.Source;
            setting.ToolTip = resultRow;
            settingsContainer.Children.Add(setting);
        }

        /// <summary>
        /// アクションのアイコンを除去する.
        /// </summary>
        public void DeleteSetting(MMAction action)
        {
            foreach (SettingImageControl setting in settingsContainer.Children)
            {
                if (setting.ActionID == action.ActionID)
                {
                    // The loop stops right after the removal, so it never continues over the
                    // changed collection; only the first icon with that ActionID is removed.
                    settingsContainer.Children.Remove(setting);
                    break;
                }
            }
        }

        /// <summary>
        /// アクションの実行結果をアイコンと外枠に反映する.
        /// </summary>
        public void UpdateActionResult(ArrayList resultList, ResultGeneral updateResult)
        {
            App.g_log.Write(3, string.Format("Start UpdateActionResult. action={0}", updateResult.ActionName), "CustomVieport2DVisual::UpdateActionResult");

            // 実行したアクションのアイコンを見つけて、その表示を更新する
            foreach (SettingImageControl setting in settingsContainer.Children)
            {
                // There is no break, so every icon whose action has this name is updated.
                if (setting.ActionName == updateResult.ActionName)
                {
                    SetResultRow(setting, updateResult);
                    setting.SetSettingImageStatus(GetSettingImageStatus(updateResult.Response));
                }
            }

            // アラート中なら外枠を点滅させる
            if (ManagerGlobal.GetAlertStatus(resultList).AlertMode)
            {
                // Each alert result starts the blink again from opacity 0.
                StartOutBorderAnimation();
            }
            else
            {
                // Passing null removes the animation, so the border's opacity returns to its
                // non-animated value.
                borderOut.BeginAnimation(Border.OpacityProperty, null);
            }
        }

        /// <summary>
        /// 外枠とアイコンの点滅を止める.
        /// </summary>
        public void StopOutBorderAnimation()
        {
            borderOut.BeginAnimation(Border.OpacityProperty, null);
            foreach (SettingImageControl setting in settingsContainer.Children)
            {
                // The icons' own border animations are stopped here too; the non-alert branch of
                // UpdateActionResult touches only the outer border.
                setting.StopBorderAnimation();
            }
        }

        /// <summary>
        /// 背景色を設定する（0:透明、1:白、2:黒）.
        /// </summary>
        public void SetBackgroundColor(int colorNumber)
        {
            // Any value other than 1 or 2, including 0, gives the transparent background.
            switch (colorNumber)
            {
                case 1:
                    gridBase.Background = new SolidColorBrush(Colors.White);
                    textName.Foreground = new SolidColorBrush(Colors.Black);
                    break;
                case 2:
                    gridBase.Background = new SolidColorBrush(Colors.Black);
                    textName.Foreground = new SolidColorBrush(Colors.White);
                    break;
                default:
                    // Transparent, not null, so the face still takes clicks and drops.
                    gridBase.Background = new SolidColorBrush(Colors.Transparent);
                    textName.Foreground = new SolidColorBrush(Colors.Black);
                    break;
            }
        }

        /// <summary>
        /// 編集中の印を表示する.
        /// </summary>
        public void SetEditedStatus(bool isEdited)
        {
            // Collapsed rather than Hidden, so the mark takes no space while off.
            textEdited.Visibility = isEdited ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion // public

        #region private

        /// <summary>
        /// アイコンのツールチップに実行結果のステータス文字列と更新日時を設定する.
        /// </summary>
        private void SetResultRow(SettingImageControl setting, ResultGeneral result)
        {
            ResultRowControl resultRow = (ResultRowControl)setting.ToolTip;
            resultRow.textStatus.Text = ManagerGlobal.GetActionStatusString(result.Response);
            // In this custom format '/' becomes the current culture's date separator and HH gives
            // a 24-hour clock.
            resultRow.textLastupdate.Text = result.LastUpdate.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// 外枠の点滅を開始する.
        /// </summary>
        private void StartOutBorderAnimation()
        {
            DoubleAnimation animation = new DoubleAnimation();
            animation.From = 0.0;
            animation.To = 1.0;
            // Fades in over 500 ms and, with AutoReverse, out over another 500 ms, so one blink
            // lasts one second and repeats until the animation is removed.
            animation.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            animation.AutoReverse = true;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            borderOut.BeginAnimation(Border.OpacityProperty, animation);
        }

        /// <summary>
        /// 実行結果からアイコンの状態を取得する.
        /// </summary>
        private static SettingImageControl.SettingImageStatusType GetSettingImageStatus(ActionResultType type)
        {
            // Only CompleteFailure and RecoveryFailure give Alert; Failure, Success,
            // RecoveryCompletion, DontDo and None all fall through to Update.
            if (type == ActionResultType.CompleteFailure || type == ActionResultType.RecoveryFailure)
            {
                return SettingImageControl.SettingImageStatusType.Alert;
            }
            else if (type == ActionResultType.Recovery)
            {
                return SettingImageControl.SettingImageStatusType.Recovery;
            }
            else if (type == ActionResultType.NotificationOnly)
            {
                return SettingImageControl.SettingImageStatusType.NotificationOnly;
            }
            return SettingImageControl.SettingImageStatusType.Update;
        }

        /// <summary>
        /// アクションの種類からアイコンの種類を取得する.
        /// </summary>
        private static ResultRowControl.ImageType GetImageType(ActionType type)
        {
            // Unknown has no icon of its own and shows the ping icon.
            switch (type)
            {
                case ActionType.Port:
                    return ResultRowControl.ImageType.port;
                case ActionType.Web:
                    return ResultRowControl.ImageType.web;
                case ActionType.Database:
                    return ResultRowControl.ImageType.db;
                case ActionType.Hardware:
                    return ResultRowControl.ImageType.hardware;
                case ActionType.EventLog:
                    return ResultRowControl.ImageType.eventLog;
                case ActionType.Process:
                    return ResultRowControl.ImageType.process;
                case ActionType.Custom:
                    return ResultRowControl.ImageType.custom;
                default:
                    // Ping also reaches this default.
                    return ResultRowControl.ImageType.ping;
            }
        }

        #endregion // private
    }
}

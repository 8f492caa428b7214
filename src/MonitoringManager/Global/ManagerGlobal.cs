/*
 * Holds shared message-box and server-status strings and maps action results to the status text
 * shown for a monitored server. GetAlertStatus condenses a server's ActionResultList of
 * ResultGeneral entries into one AlertStatus: a CompleteFailure or RecoveryFailure wins outright,
 * otherwise one pass picks among Recovery, NotificationOnly, Failure, RecoveryCompletion and
 * Success by a fixed precedence and by LastUpdate. TrimingInformationForRecovery shortens the
 * detail text of recovery results before it is shown.
 */
using System;
using System.Collections;

using ZennoTo.Interop;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Global
{
    public static class ManagerGlobal
    {
        /// <summary>
        /// メッセージボックスのタイトル
        /// </summary>
        public const string MESSAGE_TITLE = "ZennoTo";

        /// <summary>
        /// サイトロック版の動作モードフラグ
        /// </summary>
        #pragma warning disable 219
        public const bool WithSiteLockVersion = false;
        #pragma warning restore 219
        
        /// <summary>
        /// サーバーのステータス文字列（設定が無効）
        /// </summary>
        public const string ACTION_STATUS_INVALID_SETTING = "設定が無効です。";
        
        /// <summary>
        /// サーバーのステータス文字列（成功）
        /// </summary>
        public const string ACTION_STATUS_SUCCESS = "正常です。";
        
        /// <summary>
        /// サーバーのステータス文字列（失敗）
        /// </summary>
        public const string ACTION_STATUS_FAILURE = "確認に失敗しました。";
        
        /// <summary>
        /// サーバーのステータス文字列（障害発生）
        /// </summary>
        public const string ACTION_STATUS_COMPLETE_FAILURE = "アラートが発生しました。";
        
        /// <summary>
        /// サーバーのステータス文字列（障害発生：リカバリー失敗）
        /// </summary>
        public const string ACTION_STATUS_RECOVERY_FAILURE = "リカバリーに失敗しました。";
        
        /// <summary>
        /// サーバー ステータス文字列（障害発生：リカバリー実行中）
        /// </summary>
        public const string ACTION_STATUS_RECOVERY_DOING = "リカバリーを実行中です。";
        
        /// <summary>
        /// サーバー ステータス文字列（障害発生：リカバリー完了）
        /// </summary>
        public const string ACTION_STATUS_RECOVERY_SUCCESS = "リカバリーに成功しました。";

        /// <summary>
        /// サーバー ステータス文字列（応答なし）
        /// </summary>
        public const string ACTION_STATUS_NONE = "応答がありません。";

        /// <summary>
        /// サーバー ステータス文字列（結果なし）
        /// </summary>
        public const string ACTION_STATUS_NO_RESULT = "結果がありません。";

        /// <summary>
        /// サーバー ステータス文字列（通知のみ）
        /// </summary>
        public const string ACTION_STATUS_NOTIFICATION_ONLY = "通知のみ行いました。";

        /// <summary>
        /// サーバー実行結果からステータスメッセージを生成
        /// </summary>
        public static string GetActionStatusString(ActionResultType type)
        {
            // Starts at the no-response text, so any enum value without a case, including values
            // added later, returns that text.
            string statusString = ACTION_STATUS_NONE;

            switch (type)
            {
                case ActionResultType.None:
                    statusString = ACTION_STATUS_NONE;
                    break;

                case ActionResultType.Success:
                    statusString = ACTION_STATUS_SUCCESS;
                    break;

                case ActionResultType.Failure:
                    statusString = ACTION_STATUS_FAILURE;
                    break;

                case ActionResultType.CompleteFailure:
                    statusString = ACTION_STATUS_COMPLETE_FAILURE;
                    break;

                case ActionResultType.NotificationOnly:
                    statusString = ACTION_STATUS_NOTIFICATION_ONLY;
                    break;

                // Recovery maps to the in-progress text, not to a completed recovery.
                case ActionResultType.Recovery:
                    statusString = ACTION_STATUS_RECOVERY_DOING;
                    break;

                case ActionResultType.RecoveryFailure:
                    statusString = ACTION_STATUS_RECOVERY_FAILURE;
                    break;

                case ActionResultType.RecoveryCompletion:
                    statusString = ACTION_STATUS_RECOVERY_SUCCESS;
                    break;
                    
                default:
                    break;
            }

            return statusString;
        }

        /// <summary>
        /// アラートステータス情報クラス
        /// </summary>
        public class AlertStatus
        {
            /// <summary>アラート実行中（true） or 通常状態（false）</summary>
            public bool AlertMode = false;

            /// <summary>リカバリー実行中（true） or 障害復旧状態（false）</summary>
            public bool RecoveryMode = false;
            
            /// <summary>アラート、または、リカバリーの状況</summary>
            public string Status = string.Empty;
            
            /// <summary>アラート、または、リカバリーの詳細状況</summary>
            public string DetailStatus = string.Empty;
            
            /// <summary>ステータスが最後に更新された日時</summary>
            public string LastUpdate = "----/--/-- --:--:--";
            
            /// <summary>アクション名</summary>
            public string ActionName = string.Empty;
        }

        /// <summary>
        /// サーバー情報からアラートステータス情報を生成
        /// </summary>
        public static AlertStatus GetAlertStatus(Configuration.MMTargetServer serverInfo)
        {
            // Reads ActionResultList from the server; a null serverInfo throws
            // NullReferenceException.
            return GetAlertStatus(serverInfo.ActionResultList);
        }

        /// <summary>
        /// アクション実行結果リストからアラートステータス情報を生成
        /// </summary>
        public static AlertStatus GetAlertStatus(ArrayList actionResultList)
        {
            // Every element must be a ResultGeneral, or the cast below throws
            // InvalidCastException; a null list throws at Count. With an empty list no status is
            // chosen, so Status, ActionName and DetailStatus come back empty and LastUpdate shows
            // the dash placeholder.
            AlertStatus alertStatus = new AlertStatus();
            string actionStatus = string.Empty;
            string status = string.Empty;
            // Stays at the DateTime default and is compared with recentUpdate at the end to tell
            // whether any result was chosen.
            DateTime lastUpdate = new DateTime();
            DateTime recentUpdate = new DateTime();

            string actionName = string.Empty;
            bool alert = false;

            bool isRecoveryAttempt = false;
            bool isCompleteFailure = false;
            bool isNotificationOnly = false;
            bool isFailure = false;

            // リストから状態を調査
            for (int alertIndex = 0; alertIndex < actionResultList.Count; alertIndex++)
            {
                ResultGeneral result = (ResultGeneral)actionResultList[alertIndex];
                // The first failure-type entry in list order wins and the loop stops, whether or
                // not another one is newer.
                if (result.Response == ActionResultType.CompleteFailure || result.Response == ActionResultType.RecoveryFailure)
                {
                    //リストに障害・エラー発生あり
                    actionName = result.ActionName;
                    actionStatus = result.Response == ActionResultType.CompleteFailure ? ACTION_STATUS_COMPLETE_FAILURE : ACTION_STATUS_RECOVERY_FAILURE;
                    recentUpdate = result.LastUpdate;
                    if (result.Response == ActionResultType.RecoveryFailure)
                    {
                        status = TrimingInformationForRecovery(result.Information);
                    }
                    else
                    {
                        status = result.Information;
                    }
                    isCompleteFailure = true;
                    alert = true;
                    break;
                }
            }

            // Precedence within one pass: the first Recovery replaces whatever was chosen earlier
            // and then blocks all other types. Otherwise NotificationOnly is taken when at least
            // as new as the current pick, then Failure, then RecoveryCompletion or Success. For
            // example, Success at 10:00, Failure at 09:00, NotificationOnly at 08:00: Success is
            // picked first, the first Failure replaces it whatever its time (recentUpdate 09:00),
            // and NotificationOnly at 08:00 is older, so Failure is returned.
            if (!isCompleteFailure)
            {
                // リストに障害・エラー発生なし
                for (int alertIndex = 0; alertIndex < actionResultList.Count; alertIndex++)
                {
                    ResultGeneral result = (ResultGeneral)actionResultList[alertIndex];
                    // actionName is taken with the status it names, below.
                    if (result.Response == ActionResultType.Recovery)
                    {
                        //リカバリー実行中を発見
                        if (!isRecoveryAttempt || recentUpdate < result.LastUpdate)
                        {
                            actionStatus = ACTION_STATUS_RECOVERY_DOING;
                            actionName = result.ActionName;
                            recentUpdate = result.LastUpdate;
                            status = TrimingInformationForRecovery(result.Information);
                            isRecoveryAttempt = true;
                        }
                    }

                    if (!isRecoveryAttempt)
                    {
                        //リカバリー実行中なし
                        if (result.Response == ActionResultType.NotificationOnly)
                        {
                            //通知のみを発見
                            if (recentUpdate <= result.LastUpdate)
                            {
                                //通知のみが最新
                                actionStatus = ACTION_STATUS_NOTIFICATION_ONLY;
                                actionName = result.ActionName;
                                recentUpdate = result.LastUpdate;
                                status = result.Information;
                                isNotificationOnly = true;
                            }
                        }

                        if (!isNotificationOnly)
                        {
                            //通知のみなし
                            if (result.Response == ActionResultType.Failure)
                            {
                                //失敗を発見
                                if (!isFailure || recentUpdate < result.LastUpdate)
                                {
                                    //失敗が最新
                                    actionStatus = ACTION_STATUS_FAILURE;
                                    actionName = result.ActionName;
                                    recentUpdate = result.LastUpdate;
                                    status = result.Information;
                                    isFailure = true;
                                }
                            }

                            if (!isFailure)
                            {
                                //失敗なし
                                if (result.Response == ActionResultType.RecoveryCompletion)
                                {
                                    //復旧完了を発見
                                    if (actionStatus != ACTION_STATUS_NOTIFICATION_ONLY && recentUpdate < result.LastUpdate)
                                    {
                                        //復旧完了が最新
                                        actionStatus = ACTION_STATUS_RECOVERY_SUCCESS;
                                        actionName = result.ActionName;
                                        recentUpdate = result.LastUpdate;
                                        status = TrimingInformationForRecovery(result.Information);
                                    }
                                }
                                else if (result.Response == ActionResultType.Success)
                                {
                                    //成功を発見
                                    if (actionStatus != ACTION_STATUS_NOTIFICATION_ONLY && recentUpdate < result.LastUpdate)
                                    {
                                        //成功が最新
                                        actionStatus = ACTION_STATUS_SUCCESS;
                                        actionName = result.ActionName;
                                        recentUpdate = result.LastUpdate;
                                        status = result.Information;
                                    }
                                }
                            }
                        }
                    }
                }
                // AlertMode is true only when the first loop found a CompleteFailure or
                // RecoveryFailure.
                alert = false;
            }
                
            alertStatus.Status = actionStatus;
            // ActionName is blanked whenever no status was chosen.
            alertStatus.ActionName = (actionStatus == string.Empty ? string.Empty : actionName);
            // A chosen result whose LastUpdate equals the DateTime default also shows the
            // placeholder. In the format string, '/' and ':' are replaced by the current culture's
            // date and time separators.
            alertStatus.LastUpdate = (recentUpdate.Equals(lastUpdate) ? "----/--/-- --:--:--" : recentUpdate.ToString("yyyy/MM/dd HH:mm:ss"));
            // Turns the two-character escapes backslash-r and backslash-n into a real CRLF; a null
            // Information from the chosen result throws here.
            alertStatus.DetailStatus = status.Replace("\\r\\n", "\r\n");
            alertStatus.AlertMode = alert;
            alertStatus.RecoveryMode = isRecoveryAttempt;

            return alertStatus;
        }

        /// <summary>
        /// サーバーステータスの文言を制御
        /// </summary>
        private static string TrimingInformationForRecovery(string info)
        {
            // Drops everything up to and including the first '|', so "abc|detail" gives "detail"
            // and "|x" gives "x"; text without '|' is returned unchanged, and null throws.
            int index = info.IndexOf('|');
            if (index >= 0)
            {
                return info.Substring(index + 1);
            }
            return info;
        }

        /// <summary>
        /// アクション情報が変更された場合のイベントハンドラ
        /// </summary>
        public delegate void ActionSettingChangedEventHandler();
    }
}

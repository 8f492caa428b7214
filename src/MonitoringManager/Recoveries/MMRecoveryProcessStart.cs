using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Recoveries
{
    /// <summary>
    /// [クラス] プロセスの起動によるリカバリの設定
    /// </summary>
    public class MMRecoveryProcessStart : MMRecovery
    {
        /// <summary>
        /// OSの種別
        /// </summary>
        public TargetServerOSType OSType { get; set; }

        /// <summary>
        /// プロセス
        /// </summary>
        public String Process { get; set; }

        /// <summary>
        /// 引数
        /// </summary>
        public String Argument { get; set; }

        /// <summary>
        /// 実行後の待機時間
        /// </summary>
        public String WaitTime { get; set; }

        /// <summary>
        /// ウィンドウスタイル
        /// </summary>
        public String WindowStyle { get; set; }

        /// <summary>
        /// ユーザー
        /// </summary>
        public String User { get; set; }

        /// <summary>
        /// パスワード
        /// </summary>
        public String Password { get; set; }

        /// <summary>
        /// ドメイン
        /// </summary>
        public String Domain { get; set; }

        /// <summary>
        /// [コンストラクタ] 名前とリカバリの種別を設定する
        /// </summary>
        public MMRecoveryProcessStart()
        {
            // Any code that creates this type through the parameterless constructor gets this name
            // and the ProcessStart type before setting its own properties.
            Name = "ProcessStart";
            Type = RecoveryType.ProcessStart;
        }
    }
}

using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Notifiers
{
    /// <summary>
    /// [クラス] メール通知の設定をセットするクラス
    /// The passwords are stored as Cryptography encrypts them.
    /// </summary>
    [XmlRoot("mail")]
    public class MMNotifierMail : MMNotifier
    {
        /// <summary>
        /// 送信先アドレス（カンマ区切り）
        /// </summary>
        [XmlElement("mailToAddress")]
        public string MailToAddress { get; set; }

        /// <summary>
        /// 送信元アドレス
        /// </summary>
        [XmlElement("mailFromAddress")]
        public string MailFromAddress { get; set; }

        /// <summary>
        /// SMTPサーバー
        /// </summary>
        [XmlElement("smtpServer")]
        public string SMTPServer { get; set; }

        /// <summary>
        /// SMTPポート
        /// </summary>
        [XmlElement("smtpPort")]
        public int SMTPPort { get; set; }

        /// <summary>
        /// SMTP認証 0から5
        /// </summary>
        [XmlElement("smtpAuth")]
        public int SMTPAuth { get; set; }

        /// <summary>
        /// SMTP認証ユーザー
        /// </summary>
        [XmlElement("smtpAuthUser")]
        public string SMTPAuthUser { get; set; }

        /// <summary>
        /// SMTP認証パスワード（暗号化）
        /// </summary>
        [XmlElement("smtpAuthPassword")]
        public string SMTPAuthPassword { get; set; }

        /// <summary>
        /// POPサーバー
        /// </summary>
        [XmlElement("popServer")]
        public string POPServer { get; set; }

        /// <summary>
        /// POPポート
        /// </summary>
        [XmlElement("popPort")]
        public int POPPort { get; set; }

        /// <summary>
        /// POPユーザー
        /// </summary>
        [XmlElement("popUser")]
        public string POPUser { get; set; }

        /// <summary>
        /// POPパスワード（暗号化）
        /// </summary>
        [XmlElement("popPassword")]
        public string POPPassword { get; set; }

        /// <summary>
        /// デフォルトの設定値で初期化する
        /// </summary>
        public MMNotifierMail()
        {
            Name = "mail";
            Type = NotifierType.Mail;
            MailToAddress = string.Empty;
            MailFromAddress = string.Empty;
            SMTPServer = string.Empty;
            SMTPPort = 25;
            SMTPAuth = 0;
            SMTPAuthUser = string.Empty;
            SMTPAuthPassword = string.Empty;
            POPServer = string.Empty;
            POPPort = 110;
            POPUser = string.Empty;
            POPPassword = string.Empty;
        }
    }
}

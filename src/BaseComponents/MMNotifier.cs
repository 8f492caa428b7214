using System.Xml.Serialization;
using ElneBex;

namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// [通知手段のクラス] 各通知の共通項目を設定するクラス
    /// </summary>
    public abstract class MMNotifier
    {
        /// <summary>
        /// 通知設定名
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// 通知元
        /// </summary>
        [XmlIgnore]
        public NotifierSource Source { get; set; }

        /// <summary>
        /// 通知手段の設定
        /// </summary>
        [XmlIgnore]
        public NotifierType Type { get; set; }

        /// <summary>
        /// [コンストラクタ] 既定のコンストラクタ
        /// </summary>
        protected MMNotifier() { }

    }

}

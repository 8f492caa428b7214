/*
 * Holds one action's settings, mapped to XML elements for XmlSerializer, as an abstract base for
 * concrete actions. The recovery arguments arrive as one '|'-separated string. Calling
 * AnalyzeThisRecoveryInfo splits that string into RecoveryInfoList. That list, Type and ActionID
 * are excluded from XML, so they are filled only in code. The list stays as it was until the
 * method runs with a non-empty string.
 */
using System.Collections;
using System.Xml.Serialization;
using System;

namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// アクション情報クラスのベースです 
    /// </summary>
    public abstract class MMAction
    {
        /// <summary> Recovery引数情報のリスト </summary>
        private ArrayList m_recoveryInfoList;

        /// <summary>
        /// アクションの種別
        /// </summary>
        [XmlIgnore()]
        public ActionType Type { get; set; }

        /// <summary>
        /// アクションを一意に識別するID
        /// </summary>
        [XmlIgnore()]
        public int ActionID { get; set; }

        /// <summary>
        /// アクションの名称
        /// </summary>
        [XmlElement("name")]
        public String Name { get; set; }

        /// <summary>
        /// アクションの有効情報
        /// 1=有効、それ以外=無効
        /// </summary>
        [XmlElement("validity")]
        public int Validity { get; set; }

        /// <summary>
        /// チェックするアクションのインターバル情報
        /// </summary>
        [XmlElement("checkInterval")]
        public int CheckInterval { get; set; }

        /// <summary>
        /// アクションの結果についての基準値を格納
        /// </summary>
        [XmlElement("direction")]
        public ActionDirection Direction { get; set; }

        /// <summary>
        /// Recovery時に実行するスクリプト
        /// </summary>
        [XmlElement("recovery")]
        public String Recovery
        {
            get;
            set;
        }

        /// <summary>
        /// Recovery時の種別
        /// Action設定のRecoveryタグで指定
        /// </summary>
        [XmlElement("recoveryType")]
        public RecoveryType RecoveryType
        {
            get;
            set;
        }

        /// <summary>
        /// Recovery時に実行するスクリプトの引数
        /// "|" 区切り文字列
        /// 引数に "|" を含める場合は \| と記述する
        /// </summary>
        [XmlElement("recoveryInformation")]
        public String RecoveryInformation
        {
            get;
            set;
        }

        /// <summary>
        /// アクションスクリプトの実行情報
        /// recoveryInformationで指定された引数を変換したもの
        /// アクション構築時にrecoveryInformationから分割した引数情報をArrayListに格納する
        /// </summary>
        [XmlIgnore()]
        public ArrayList RecoveryInfoList { get; set; }

        /// <summary>
        /// 最終更新日時
        /// </summary>
        [XmlElement("lastUpdate")]
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MMAction()
        {
            this.m_recoveryInfoList = new ArrayList();
            // RecoveryInfoList wraps the same storage as m_recoveryInfoList. Each Add or Clear is
            // locked on its own, but a whole parse is not one locked step.
            this.RecoveryInfoList = ArrayList.Synchronized(this.m_recoveryInfoList);

            // Empty strings rather than null mean a new action has no recovery script and no
            // arguments, and AnalyzeThisRecoveryInfo returns at once, leaving the list empty.
            this.Recovery = string.Empty;
            this.RecoveryType = RecoveryType.None;
            this.RecoveryInformation = string.Empty;
        }

        /// <summary>
        /// アクション実行情報を解析する
        /// '|'区切りで解析
        /// エスケープ文字として\|はそのまま|として格納
        /// </summary>
        public void AnalyzeThisRecoveryInfo()
        {
            // もし引数情報がなければ解析は省略する
            if (string.IsNullOrEmpty(this.RecoveryInformation))
                return;

            // 事前に格納してあった情報を削除する
            this.RecoveryInfoList.Clear();

            // 引数として分割したrecoveryInformationを格納する
            int iRecoveryCounter = 0;
            // Holds an argument that was split at escaped pipes, for example "b|" after reading
            // "b\" from "a|b\|c|d". It is added to the list when an unescaped separator or the end
            // of the string is reached.
            string tempRecoveryInfo = string.Empty;
            // The <= allows one more pass when a trailing '|' moves the counter exactly to Length.
            // IndexOf then returns -1, and the empty remainder ends the loop.
            while (iRecoveryCounter <= this.RecoveryInformation.Length)
            {
                // 切り出し位置
                int iCutStartPos = this.RecoveryInformation.IndexOf('|', iRecoveryCounter);
                if (iCutStartPos != -1)
                {
                    // 区切り文字|で文字列を区切る
                    string piece = this.RecoveryInformation.Substring(iRecoveryCounter, iCutStartPos - iRecoveryCounter);

                    // A piece ending in a backslash means the '|' just found was escaped. The
                    // backslash is dropped and the text plus a literal '|' is held back. The empty
                    // check stops Substring from being given -1 for an empty piece such as the
                    // middle of "||".
                    if (!string.IsNullOrEmpty(piece) && string.Compare(piece.Substring(piece.Length - 1, 1), @"\") == 0)
                    {
                        // \パイプの場合は保持する
                        piece = piece.Remove(piece.Length - 1);
                        tempRecoveryInfo += piece;
                        tempRecoveryInfo += "|";
                    }
                    else if (!string.IsNullOrEmpty(tempRecoveryInfo))
                    { // 区切り文字の場合はRecoveryInfoListに保存する
                        // Completes the held text with this piece: for "a|b\|c|d", the held "b|"
                        // plus "c" becomes "b|c".
                        this.RecoveryInfoList.Add(tempRecoveryInfo + piece);
                        tempRecoveryInfo = string.Empty;
                    }
                    else
                    {
                        // Empty pieces are kept here. So "a||b" gives "a", "" and "b", and a
                        // leading '|' gives a leading empty entry.
                        this.RecoveryInfoList.Add(piece);
                    }
                }
                else
                {
                    // 区切り文字が見つからなかった場合は最後の領域が保存領域！
                    string piece = this.RecoveryInformation.Substring(iRecoveryCounter, this.RecoveryInformation.Length - iRecoveryCounter);
                    piece = piece.Replace(@"\|", "|");

                    // Held text is completed with the last segment even when that segment is
                    // empty, so "a\|" gives the single argument "a|".
                    if (!string.IsNullOrEmpty(tempRecoveryInfo))
                    {
                        this.RecoveryInfoList.Add(tempRecoveryInfo + piece);
                        break;
                    }
                    else if (string.IsNullOrEmpty(piece))
                    {
                        // An empty final segment, as after a trailing '|', is not added, so "a|"
                        // gives only "a".
                        break;
                    }
                    else
                    {
                        this.RecoveryInfoList.Add(piece);
                        break;
                    }
                }
                // Steps past the separator just found. When IndexOf returned -1, every branch
                // above breaks before reaching this line.
                iRecoveryCounter = iCutStartPos + 1;
            }
        }
    }
}

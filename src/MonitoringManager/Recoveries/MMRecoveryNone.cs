/*
 * Defines a recovery kind that performs no recovery and only labels itself with a name and a type.
 */
using System;
using ZennoTo;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Recoveries
{
    /// <summary>
    /// 【クラス説明】
    /// MMRecoveryクラスを継承したリカバリ処理を行わないクラス
    /// </summary>
    public class MMRecoveryNone : MMRecovery
    {
        #region メソッド［コンストラクタ］

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MMRecoveryNone()
            : base()
        {
            // These run after base(), so they replace any Name and Type the base constructor sets.
            this.Name = "None";
            this.Type = RecoveryType.None;
        }

        #endregion
    }
}

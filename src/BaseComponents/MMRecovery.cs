/*
 * Abstract base for recovery settings, carrying a name and a recovery type.
 */
using System;
using ElneBex;

namespace ZennoTo.BaseComponents
{
    // リカバリ設定
    public abstract class MMRecovery
    {
        public string Name { get; set; }
        public RecoveryType Type { get; set; }
    }
}

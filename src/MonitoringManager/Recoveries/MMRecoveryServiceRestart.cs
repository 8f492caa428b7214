/*
 * A recovery entry whose Name and Type are both set to ServiceRestart on creation; ServiceName
 * stays null until a caller assigns it.
 */
using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Recoveries
{
    #region MMRecoveryServiceRestart
    public class MMRecoveryServiceRestart : MMRecovery
    {
        public string ServiceName { get; set; }
        
        public MMRecoveryServiceRestart()
        {
            Name = "ServiceRestart";
            Type = RecoveryType.ServiceRestart;
        }
    }
    #endregion
}

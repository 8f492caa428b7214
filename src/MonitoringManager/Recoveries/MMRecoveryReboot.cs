/*
 * Recovery of the reboot type; the constructor sets only its name and type.
 */
using System;
using System.Xml.Serialization;
using ZennoTo.BaseComponents;


namespace ZennoTo.MonitoringManager.Recoveries
{
    public class MMRecoveryReboot : MMRecovery
    {
        public MMRecoveryReboot()
        {
            this.Name = "Reboot";
            this.Type = RecoveryType.Reboot;
        }
    }
}

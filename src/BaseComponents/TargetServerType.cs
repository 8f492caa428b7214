/*
 * Lists target server kinds; None is first, so it is the enum's default value.
 */
namespace ZennoTo.BaseComponents
{
    using System.Drawing.Imaging;
    using System.Xml.Serialization;

    public enum TargetServerType { None, Web, Database, WebDatabase, SQLServerMirroring }
}

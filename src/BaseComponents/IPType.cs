namespace ZennoTo.BaseComponents
{
    /// <summary>
    /// Values of an IPAddressType as RadioIPTypeConverter binds them to a pair of radio buttons:
    /// 0 for the first button (IPv4), 1 for the second (IPv6).
    /// </summary>
    public enum IPType { Hostname, IP }
}

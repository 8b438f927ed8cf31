// Stand-in for the SNMP library "SnmpSource" (not served by any package registry): only the
// members that the SNMP plug-ins and Conversions call.
namespace SnmpSource
{
    /// <summary>
    /// SNMP value types; each value is the type's BER tag.
    /// </summary>
    public enum SnmpVarType
    {
        Integer = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        IpAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        Opaque = 0x44,
        Counter64 = 0x46
    }
}

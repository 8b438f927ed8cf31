// Stand-in for the SNMP library "SnmpSource" (not served by any package registry): only the
// members that the SNMP plug-ins and Conversions call.
namespace SnmpSource
{
    /// <summary>
    /// SNMP versions; each value is the version number sent in the message (0 = v1, 1 = v2c).
    /// </summary>
    public enum SnmpVersion
    {
        Version1 = 0,
        Version2 = 1
    }

    /// <summary>
    /// PDU types; each value is the PDU's BER tag. Get/GetRequest and Set/SetRequest are the same
    /// PDU under the two names the plug-ins use.
    /// </summary>
    public enum EnumPduType
    {
        Get = 0xA0,
        GetRequest = Get,
        Response = 0xA2,
        Set = 0xA3,
        SetRequest = Set
    }
}

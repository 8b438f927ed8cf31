// Stand-in for the SNMP library "SnmpSource" (not served by any package registry): only the
// members that the SNMP plug-ins and Conversions call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;

namespace SnmpSource
{
    /// <summary>
    /// One variable binding: an OID and its value. Received values come back as int (INTEGER), uint
    /// (Counter32, Gauge32, TimeTicks), ulong (Counter64), text (OCTET STRING, with its raw bytes in
    /// BinData; IpAddress and OBJECT IDENTIFIER in dotted form) or null. A variable the agent could not
    /// answer has an empty OID.
    /// </summary>
    public class SnmpVariable
    {
        private string m_oid;
        private object m_data;
        private byte[] m_binData;
        // Without a type, the value is sent as the type its .NET type suggests.
        private SnmpVarType? m_type;

        public static SnmpVariable CreateSnmpVariable(string oid)
        {
            SnmpVariable variable = new SnmpVariable();
            variable.m_oid = oid;
            return variable;
        }

        public static SnmpVariable CreateSnmpVariable(string oid, object data, SnmpVarType type)
        {
            SnmpVariable variable = CreateSnmpVariable(oid);
            variable.m_data = data;
            variable.m_type = type;
            return variable;
        }

        public string OID
        {
            get { return m_oid; }
        }

        public object Data
        {
            get { return m_data; }
            set { m_data = value; }
        }

        public byte[] BinData
        {
            get { return m_binData; }
        }

        public override string ToString()
        {
            return m_oid + " = " + (m_data == null ? "null" : m_data.ToString());
        }

        /// <summary>
        /// The variable binding as sent; a GET sends every value as NULL.
        /// </summary>
        internal byte[] Encode(bool valueAsNull)
        {
            return Ber.Tlv(Ber.SEQUENCE, Ber.Tlv((int)SnmpVarType.ObjectIdentifier, Ber.Oid(m_oid)),
                valueAsNull ? Ber.Tlv((int)SnmpVarType.Null) : EncodeValue());
        }

        private byte[] EncodeValue()
        {
            SnmpVarType type = m_type ?? (m_data == null ? SnmpVarType.Null
                : (m_data is string || m_data is byte[]) ? SnmpVarType.OctetString
                : m_data is uint ? SnmpVarType.Gauge32
                : m_data is ulong ? SnmpVarType.Counter64 : SnmpVarType.Integer);
            CultureInfo invariant = CultureInfo.InvariantCulture;
            byte[] content;
            switch (type)
            {
                case SnmpVarType.Integer:
                    content = Ber.Integer(Convert.ToInt32(m_data, invariant));
                    break;
                case SnmpVarType.OctetString:
                case SnmpVarType.Opaque:
                    content = m_data as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(m_data, invariant));
                    break;
                case SnmpVarType.Null:
                    content = new byte[0];
                    break;
                case SnmpVarType.ObjectIdentifier:
                    content = Ber.Oid(m_data.ToString());
                    break;
                case SnmpVarType.IpAddress:
                    content = IPAddress.Parse(m_data.ToString()).GetAddressBytes();
                    break;
                case SnmpVarType.Counter64:
                    content = Ber.Unsigned(Convert.ToUInt64(m_data, invariant));
                    break;
                default:
                    content = Ber.Unsigned(Convert.ToUInt32(m_data, invariant));
                    break;
            }
            return Ber.Tlv((int)type, content);
        }

        /// <summary>
        /// Reads a received variable binding. When answered is false the OID is left empty.
        /// </summary>
        internal static SnmpVariable Decode(byte[] buffer, int start, int length, bool answered)
        {
            int pos = start, oidStart, oidLength, valueStart, valueLength;
            Ber.Read(buffer, ref pos, out oidStart, out oidLength);
            int tag = Ber.Read(buffer, ref pos, out valueStart, out valueLength);

            SnmpVariable variable = new SnmpVariable();
            // The exceptions noSuchObject, noSuchInstance and endOfMibView (0x80-0x82) mean the agent
            // had no value for this OID.
            variable.m_oid = (answered && tag < 0x80) ? Ber.ToOid(buffer, oidStart, oidLength) : "";
            switch ((SnmpVarType)tag)
            {
                case SnmpVarType.Integer:
                    variable.m_data = (int)Ber.ToInteger(buffer, valueStart, valueLength);
                    break;
                case SnmpVarType.OctetString:
                case SnmpVarType.Opaque:
                case SnmpVarType.IpAddress:
                    variable.m_binData = new byte[valueLength];
                    Array.Copy(buffer, valueStart, variable.m_binData, 0, valueLength);
                    variable.m_data = (tag == (int)SnmpVarType.IpAddress)
                        ? new IPAddress(variable.m_binData).ToString()
                        : Encoding.UTF8.GetString(variable.m_binData);
                    break;
                case SnmpVarType.ObjectIdentifier:
                    variable.m_data = Ber.ToOid(buffer, valueStart, valueLength);
                    break;
                case SnmpVarType.Counter32:
                case SnmpVarType.Gauge32:
                case SnmpVarType.TimeTicks:
                    variable.m_data = (uint)Ber.ToUnsigned(buffer, valueStart, valueLength);
                    break;
                case SnmpVarType.Counter64:
                    variable.m_data = Ber.ToUnsigned(buffer, valueStart, valueLength);
                    break;
            }
            return variable;
        }
    }

    /// <summary>
    /// The variables of a PDU, in order.
    /// </summary>
    public class SnmpVariableCollection : List<SnmpVariable>
    {
        /// <summary>
        /// Copies the variables into an object array, the form the plug-ins hand on.
        /// </summary>
        public void CopyTo(object[] array, int index)
        {
            ((ICollection)this).CopyTo(array, index);
        }
    }
}

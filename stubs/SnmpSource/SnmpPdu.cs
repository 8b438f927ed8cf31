// Stand-in for the SNMP library "SnmpSource" (not served by any package registry): only the
// members that the SNMP plug-ins and Conversions call.
using System.Text;

namespace SnmpSource
{
    /// <summary>
    /// An SNMP v1/v2c message: version, community and one PDU with its variables.
    /// </summary>
    public class SnmpPdu
    {
        private SnmpVariableCollection m_variables = new SnmpVariableCollection();

        public string Community { get; set; }

        public SnmpVersion Version { get; set; }

        /// <summary>
        /// The agent address of a v1 trap; GET and SET requests do not carry it.
        /// </summary>
        public string V1remoteipaddress { get; set; }

        public EnumPduType PduType { get; set; }

        public SnmpVariableCollection InnerVariables
        {
            get { return m_variables; }
        }

        public void AddRequestVariables(SnmpVariable variable)
        {
            m_variables.Add(variable);
        }

        internal byte[] Encode(int requestId)
        {
            byte[][] bindings = new byte[m_variables.Count][];
            for (int i = 0; i < bindings.Length; ++i)
                bindings[i] = m_variables[i].Encode(PduType == EnumPduType.Get);

            int integer = (int)SnmpVarType.Integer;
            return Ber.Tlv(Ber.SEQUENCE,
                Ber.Tlv(integer, Ber.Integer((int)Version)),
                Ber.Tlv((int)SnmpVarType.OctetString, Encoding.UTF8.GetBytes(Community)),
                Ber.Tlv((int)PduType,
                    Ber.Tlv(integer, Ber.Integer(requestId)),
                    Ber.Tlv(integer, Ber.Integer(0)),   // error-status
                    Ber.Tlv(integer, Ber.Integer(0)),   // error-index
                    Ber.Tlv(Ber.SEQUENCE, bindings)));
        }

        /// <summary>
        /// Reads a received message. A nonzero error-status means the agent carried out none of the
        /// request, so every variable then comes back with an empty OID.
        /// </summary>
        internal static SnmpPdu Decode(byte[] message, out int requestId)
        {
            int pos = 0, start, length;
            SnmpPdu pdu = new SnmpPdu();
            Ber.Read(message, ref pos, out start, out length);
            pos = start;
            Ber.Read(message, ref pos, out start, out length);
            pdu.Version = (SnmpVersion)Ber.ToInteger(message, start, length);
            Ber.Read(message, ref pos, out start, out length);
            pdu.Community = Encoding.UTF8.GetString(message, start, length);
            pdu.PduType = (EnumPduType)Ber.Read(message, ref pos, out start, out length);

            pos = start;
            Ber.Read(message, ref pos, out start, out length);
            requestId = (int)Ber.ToInteger(message, start, length);
            Ber.Read(message, ref pos, out start, out length);
            bool answered = Ber.ToInteger(message, start, length) == 0;
            Ber.Read(message, ref pos, out start, out length);   // error-index
            Ber.Read(message, ref pos, out start, out length);
            for (int end = start + length, bindingPos = start; bindingPos < end; )
            {
                Ber.Read(message, ref bindingPos, out start, out length);
                pdu.m_variables.Add(SnmpVariable.Decode(message, start, length, answered));
            }
            return pdu;
        }
    }
}

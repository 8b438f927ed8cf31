// Stand-in for the SNMP library "SnmpSource" (not served by any package registry): only the
// members that the SNMP plug-ins and Conversions call.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SnmpSource
{
    /// <summary>
    /// Sends SNMP requests over UDP and waits for the answers.
    /// </summary>
    public class SnmpSession
    {
        private static int s_requestId = Environment.TickCount & 0xFFFF;

        /// <summary>
        /// How long a request waits for its answer, in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        public bool IsLogging { get; set; }

        public string LogFileName { get; set; }

        /// <summary>
        /// Sends the PDU to ip:port and returns the agent's response PDU, its variables in request
        /// order. Throws TimeoutException when no answer comes within Timeout, and SocketException
        /// when the request cannot be delivered (for example, nothing listens on the port).
        /// </summary>
        public SnmpPdu SyncRequest(string ip, int port, SnmpPdu pdu)
        {
            int requestId = Interlocked.Increment(ref s_requestId);
            byte[] request = pdu.Encode(requestId);
            string peer = ip + ":" + port;
            Log("Request to " + peer, pdu);

            // A socket of its own per request, so no late answer to an earlier request can arrive.
            using (UdpClient client = new UdpClient())
            {
                client.Connect(ip, port);
                client.Send(request, request.Length);
                if (!client.Client.Poll(Timeout * 1000, SelectMode.SelectRead))
                {
                    Log("No response from " + peer + " within " + Timeout + " ms", null);
                    throw new TimeoutException("No response from " + peer + " within " + Timeout + " ms.");
                }
                System.Net.IPEndPoint sender = null;
                int responseId;
                SnmpPdu response = SnmpPdu.Decode(client.Receive(ref sender), out responseId);
                Log("Response from " + peer, response);
                return response;
            }
        }

        private void Log(string what, SnmpPdu pdu)
        {
            if (!IsLogging)
                return;
            StringBuilder line = new StringBuilder(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + what);
            if (pdu != null)
            {
                line.Append(": " + pdu.PduType + " " + pdu.Version + " community \"" + pdu.Community + "\"");
                foreach (SnmpVariable variable in pdu.InnerVariables)
                    line.Append(", " + variable);
            }
            File.AppendAllText(LogFileName, line.ToString() + Environment.NewLine);
        }
    }
}

/*
 * Exercises the OPC toolkit wrapper. A fresh OPCWrapper per test is initialised in the constructor
 * and uninitialised in Dispose. Tags are created with a value and quality, then read back,
 * including time stamp and quality. Client writes arrive over the wrapper's line-based TCP
 * interface on the port given in WTOPCSVR_PORT. They are routed through the WriteNotifyProcess
 * callback, which can reject a value and replace it.
 */
using System;
using System.IO;
using System.Net.Sockets;
using OPCToolKitWrapper;
using Xunit;

namespace Tests
{
    public class OPCWrapperTests : IDisposable
    {
        private const int Port = 47150;
        private readonly OPCWrapper m_toolkit = new OPCWrapper(Guid.NewGuid());

        public OPCWrapperTests()
        {
            // Set before DoInitWTOPCsvr, the port the TCP interface uses and the write test
            // connects to.
            Environment.SetEnvironmentVariable("WTOPCSVR_PORT", Port.ToString());
            // Before initialisation, an update on a zero handle fails instead of throwing.
            Assert.False(m_toolkit.DoUpdateTag(IntPtr.Zero, 1, OPC_Quality.Good));
            Assert.True(m_toolkit.DoInitWTOPCsvr(1000));
        }

        public void Dispose()
        {
            m_toolkit.DoUninitWTOPCsvr();
        }

        [Fact]
        public void TagValuesRoundTripAsVariants()
        {
            IntPtr tag = IntPtr.Zero;
            object read;
            // Covers integer, unsigned, long, short, byte, double, float, bool, string and null.
            // Each value must come back equal and of the same type.
            foreach (object value in new object[] { 42, 7u, -5L, (short)-2, (byte)9, 2.5, 1.5f, true, "text", null })
            {
                tag = m_toolkit.DoCreateTag("Ch.R." + value, value, OPC_Quality.Good, true);
                Assert.True(m_toolkit.DoReadTag(tag, out read));
                Assert.Equal(value, read);
            }
            OPC_Quality quality;
            DateTime time;
            // tag is the last one created, the one holding null, now updated to a string with Bad
            // quality.
            Assert.True(m_toolkit.DoUpdateTag(tag, "new", OPC_Quality.Bad));
            Assert.True(m_toolkit.DoReadTagWithTimeStamp(tag, out read, out quality, out time));
            Assert.Equal(new object[] { "new", OPC_Quality.Bad }, new object[] { read, quality });
        }

        [Fact]
        public void ClientWriteGoesThroughWriteNotification()
        {
            IntPtr tag = m_toolkit.DoCreateTag("Ch.R.Set", 1.5, OPC_Quality.Good, true);
            m_toolkit.DoCreateTag("Ch.R.Get", 1, OPC_Quality.Good, false);
            object written = null;
            // A negative value is refused by the device and corrected to 0.
            WriteNotifyProcess notify = (IntPtr handle, ref object value, out uint deviceError) =>
            {
                written = value;
                deviceError = (handle == tag && (double)value >= 0) ? 0u : 1u;
                if (deviceError != 0)
                    value = 0.0;
            };
            // Registered before the client connects, so the first WRITE already goes through it.
            OPCWrapper.EnableWriteNotification(notify, 1);
            using (TcpClient client = new TcpClient("127.0.0.1", Port))
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                Func<string, string> ask = line => { writer.WriteLine(line); return reader.ReadLine(); };
                // The reply carries the deviceError the callback set.
                Assert.Equal("OK 0", ask("WRITE Ch.R.Set 3.25"));
                Assert.Equal(3.25, written);
                // Ch.R.Get was created with the writable flag false, so it is refused before the
                // callback.
                Assert.Equal("ERR not writable", ask("WRITE Ch.R.Get 2"));
                Assert.Equal("OK 1", ask("WRITE Ch.R.Set -4"));
                // -4 gives error 1, and the first LIST line shows Set holding the corrected 0.
                Assert.Equal("Ch.R.Set\t0\t192\t1", ask("LIST"));
            }
            // Keeps the delegate from being collected before the writes that call it are finished.
            GC.KeepAlive(notify);
        }
    }
}

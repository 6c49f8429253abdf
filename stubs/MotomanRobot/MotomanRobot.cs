/*
 * Stands in for a Motoman robot controller's high-speed Ethernet server, as far as the PLC library
 * (CogMotoServer) uses it: UDP on 127.0.0.1 only, the plural register read/write command 0x0301
 * (service 0x33 read, 0x34 write). The registers are kept in memory, and a test reads and sets
 * them directly through the indexer.
 *
 * Frames: a 32-byte header ("YERC", header size 0x20, data size, 3, division 1, ack, request id,
 * block no, "99999999", then command/instance/attribute/service in a request, or service+0x80/
 * status/added status size/added status in an answer), followed by the data part; all fields
 * little-endian. Register data is a 4-byte count then one 16-bit word per register. A read answer
 * carries count and words; a write answer is the header alone. A bad request gets status 0x08
 * (unknown command) or 0x1F with a 1-word added status.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MotomanRobot
{
    public sealed class MotomanController : IDisposable
    {
        const int HeaderSize = 32;
        const int RegisterCount = 1000;   // registers 0..999
        const int WritableRegisters = 560; // registers 0..559 may be written
        const int MaxCount = 237;

        readonly ushort[] m_registers = new ushort[RegisterCount];
        readonly UdpClient m_udp;
        readonly Thread m_thread;
        volatile bool m_closed;

        public MotomanController(int port)
        {
            m_udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            m_thread = new Thread(Serve) { IsBackground = true, Name = "MotomanRobot" };
            m_thread.Start();
        }

        public ushort this[int register]
        {
            get { lock (m_registers) return m_registers[register]; }
            set { lock (m_registers) m_registers[register] = value; }
        }

        public void Dispose()
        {
            m_closed = true;
            m_udp.Close();
            m_thread.Join(1000);
        }

        void Serve()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] request;
                try
                {
                    request = m_udp.Receive(ref from);
                }
                catch (Exception) when (!m_closed)
                {
                    continue; // e.g. the last answer's port was closed
                }
                catch (Exception)
                {
                    return;
                }

                var answer = Answer(request);
                if (answer != null)
                {
                    try { m_udp.Send(answer, answer.Length, from); }
                    catch (Exception) when (!m_closed) { }
                    catch (Exception) { return; }
                }
            }
        }

        /// <summary>
        /// The answer frame for one request, or null when the datagram is no request frame at all.
        /// </summary>
        byte[] Answer(byte[] req)
        {
            if (req.Length < HeaderSize || req[0] != 'Y' || req[1] != 'E' || req[2] != 'R' || req[3] != 'C' || req[10] != 0)
                return null;

            int dataSize = Word(req, 6);
            int command = Word(req, 24);
            int instance = Word(req, 26);
            byte attribute = req[28];
            byte service = req[29];

            if (Word(req, 4) != HeaderSize || req[8] != 3 || req[9] != 1 || req.Length != HeaderSize + dataSize)
                return Reply(req, service, 0x1F, 0xE4A7, null); // frame and declared size differ
            if (command != 0x0301)
                return Reply(req, service, 0x08, 0, null);
            if (attribute != 0)
                return Reply(req, service, 0x1F, 0xA002, null);
            if (service != 0x33 && service != 0x34)
                return Reply(req, service, 0x1F, 0xA000, null);
            if (dataSize < 4)
                return Reply(req, service, 0x1F, 0xB003, null);

            long count = BitConverter.ToUInt32(req, HeaderSize);
            int limit = service == 0x33 ? RegisterCount : WritableRegisters;
            if (count < 1 || count > MaxCount || instance + count > limit)
                return Reply(req, service, 0x1F, 0xA001, null);

            lock (m_registers)
            {
                if (service == 0x34)
                {
                    if (dataSize != 4 + 2 * count)
                        return Reply(req, service, 0x1F, 0xB003, null);
                    for (int i = 0; i < count; i++)
                        m_registers[instance + i] = Word(req, HeaderSize + 4 + 2 * i);
                    return Reply(req, service, 0, 0, null);
                }

                if (dataSize != 4)
                    return Reply(req, service, 0x1F, 0xB003, null);
                var data = new byte[4 + 2 * count];
                Array.Copy(req, HeaderSize, data, 0, 4);
                for (int i = 0; i < count; i++)
                {
                    data[4 + 2 * i] = (byte)m_registers[instance + i];
                    data[5 + 2 * i] = (byte)(m_registers[instance + i] >> 8);
                }
                return Reply(req, service, 0, 0, data);
            }
        }

        static byte[] Reply(byte[] req, byte service, byte status, ushort addedStatus, byte[] data)
        {
            var ans = new byte[HeaderSize + (data?.Length ?? 0)];
            Array.Copy(req, ans, 24); // "YERC", sizes, 3, division, request id, "99999999"
            ans[4] = HeaderSize;
            ans[5] = 0;
            ans[6] = (byte)(ans.Length - HeaderSize);
            ans[7] = (byte)((ans.Length - HeaderSize) >> 8);
            ans[10] = 1; // ack: answer
            ans[12] = ans[13] = ans[14] = 0;
            ans[15] = 0x80; // block no 0x80000000: the last (only) block
            ans[24] = (byte)(service + 0x80);
            ans[25] = status;
            if (addedStatus != 0)
            {
                ans[26] = 1; // one word of added status
                ans[28] = (byte)addedStatus;
                ans[29] = (byte)(addedStatus >> 8);
            }
            data?.CopyTo(ans, HeaderSize);
            return ans;
        }

        static ushort Word(byte[] b, int at) => (ushort)(b[at] | (b[at + 1] << 8));
    }
}

// Stands in for a Mitsubishi PLC (MELSEC) on the network, for the product's MC protocol client
// (Cognex.PLCDirect: McProtocolTcp, MCProtocolReader, SLMPPLCServer). It answers MC protocol requests,
// 3E and 4E frame in binary code, over TCP on 127.0.0.1 only, from its own device memory: batch read and
// batch write in word and bit units (command 0x0401 / 0x1401, subcommand 0x0000 / 0x0001) and random
// write in word units (0x1402). Any other request is answered with end code 0xC059, a device or number
// past its memory with 0xC056, a request whose data is short with 0xC061. Written from the public
// protocol description and the product's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RalveLix.Stubs
{
    public class MitsubishiPlc : IDisposable
    {
        const ushort EndCodeBadDevice = 0xC056;
        const ushort EndCodeBadCommand = 0xC059;
        const ushort EndCodeBadLength = 0xC061;

        /// <summary>
        /// One device's memory: bit devices hold points, word devices hold words.
        /// </summary>
        class Device
        {
            public string Name;
            public byte Code;
            public bool Hex;
            public bool[] Bits;
            public ushort[] Words;
            public int Size => Bits?.Length ?? Words.Length;
        }

        readonly Device[] _devices =
        {
            new Device { Name = "M", Code = 0x90, Bits = new bool[8192] },
            new Device { Name = "X", Code = 0x9C, Hex = true, Bits = new bool[0x2000] },
            new Device { Name = "Y", Code = 0x9D, Hex = true, Bits = new bool[0x2000] },
            new Device { Name = "B", Code = 0xA0, Hex = true, Bits = new bool[0x2000] },
            new Device { Name = "D", Code = 0xA8, Words = new ushort[12288] },
            new Device { Name = "R", Code = 0xAF, Words = new ushort[32768] },
            new Device { Name = "W", Code = 0xB4, Hex = true, Words = new ushort[0x2000] },
        };

        readonly object _memoryLock = new object();
        readonly List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _listener;
        Thread _acceptThread;

        /// <summary>
        /// Frame of the last request answered: "3E" or "4E".
        /// </summary>
        public string LastFrame { get; private set; }

        /// <summary>
        /// Listens on 127.0.0.1:port. The memory is kept across Stop and Start, as a PLC keeps it
        /// over a power cycle.
        /// </summary>
        public void Start(int port)
        {
            Stop();
            // A word read and a bit read of D0 and M0 on no connection, so the first real answer is not
            // late while its code is compiled (the product's client waits 100 ms).
            var route = new byte[] { 0x00, 0xFF, 0xFF, 0x03, 0x00, 0x0C, 0x00 };
            Respond(false, new byte[0], route, new byte[] { 0x10, 0x00, 0x01, 0x04, 0x00, 0x00, 0x00, 0x00, 0x00, 0xA8, 0x01, 0x00 });
            Respond(false, new byte[0], route, new byte[] { 0x10, 0x00, 0x01, 0x04, 0x01, 0x00, 0x00, 0x00, 0x00, 0x90, 0x01, 0x00 });
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            var listener = _listener;
            _acceptThread = new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "MitsubishiPlc" };
            _acceptThread.Start();
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            _acceptThread?.Join(1000);
            _acceptThread = null;
            lock (_clients)
            {
                foreach (var client in _clients) client.Close();
                _clients.Clear();
            }
        }

        public void Dispose() => Stop();

        /// <summary>
        /// A word device's word, or 16 points of a bit device from the one named (lowest in bit 0).
        /// </summary>
        public ushort GetWord(string device)
        {
            var (d, address) = Parse(device);
            lock (_memoryLock) return ReadWord(d, address);
        }

        public void SetWord(string device, ushort value)
        {
            var (d, address) = Parse(device);
            lock (_memoryLock) WriteWord(d, address, value);
        }

        /// <summary>
        /// A bit device's point, such as "M5" or "X1F".
        /// </summary>
        public bool GetBit(string device)
        {
            var (d, address) = Parse(device);
            lock (_memoryLock) return d.Bits[address];
        }

        public void SetBit(string device, bool value)
        {
            var (d, address) = Parse(device);
            lock (_memoryLock) d.Bits[address] = value;
        }

        (Device, int) Parse(string name)
        {
            var d = _devices.FirstOrDefault(x => name.StartsWith(x.Name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException("No device " + name);
            int address = Convert.ToInt32(name.Substring(d.Name.Length), d.Hex ? 16 : 10);
            return (d, address);
        }

        static ushort ReadWord(Device d, int address)
        {
            if (d.Words != null) return d.Words[address];
            int value = 0;
            for (int i = 0; i < 16; i++) if (d.Bits[address + i]) value |= 1 << i;
            return (ushort)value;
        }

        static void WriteWord(Device d, int address, ushort value)
        {
            if (d.Words != null) { d.Words[address] = value; return; }
            for (int i = 0; i < 16; i++) d.Bits[address + i] = (value & (1 << i)) != 0;
        }

        void AcceptLoop(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_clients) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "MitsubishiPlc connection" }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    // Subheader; 4E adds a serial number and two zero bytes. Then network No., PC No.,
                    // I/O No. (2), station No. and the request data length (2).
                    byte[] subheader = ReadExactly(stream, 2);
                    bool is4E = subheader[0] == 0x54 && subheader[1] == 0x00;
                    if (!is4E && !(subheader[0] == 0x50 && subheader[1] == 0x00)) break;
                    byte[] serial = is4E ? ReadExactly(stream, 4) : new byte[0];
                    byte[] route = ReadExactly(stream, 7);
                    byte[] request = ReadExactly(stream, route[5] | route[6] << 8);
                    LastFrame = is4E ? "4E" : "3E";

                    byte[] response = Respond(is4E, serial, route, request);
                    stream.Write(response, 0, response.Length);
                }
            }
            catch (Exception)
            {
                // the client went away or Stop closed the connection
            }
            finally
            {
                client.Close();
                lock (_clients) _clients.Remove(client);
            }
        }

        /// <summary>
        /// The response frame to one request: subheader (and serial number), the request's route, data
        /// length, end code and data.
        /// </summary>
        byte[] Respond(bool is4E, byte[] serial, byte[] route, byte[] request)
        {
            ushort endCode = Answer(request, out byte[] data);
            if (endCode != 0)
            {
                // Error information: the request's route, command and subcommand.
                data = route.Take(5).Concat(request.Skip(2).Take(4)).ToArray();
            }

            var response = new List<byte>();
            response.AddRange(is4E ? new byte[] { 0xD4, 0x00 } : new byte[] { 0xD0, 0x00 });
            response.AddRange(serial);
            response.AddRange(route.Take(5));
            response.AddRange(UInt16Bytes(2 + data.Length));
            response.AddRange(UInt16Bytes(endCode));
            response.AddRange(data);
            return response.ToArray();
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        static byte[] UInt16Bytes(int value) => new[] { (byte)value, (byte)(value >> 8) };

        /// <summary>
        /// Carries out one request (monitoring timer, command, subcommand, data) on the memory.
        /// </summary>
        ushort Answer(byte[] request, out byte[] data)
        {
            data = new byte[0];
            if (request.Length < 6) return EndCodeBadLength;
            int command = request[2] | request[3] << 8;
            int subcommand = request[4] | request[5] << 8;
            bool bits = subcommand == 0x0001;
            if (subcommand != 0x0000 && !(bits && command != 0x1402)) return EndCodeBadCommand;

            lock (_memoryLock)
            {
                try
                {
                    int p = 6;
                    switch (command)
                    {
                        case 0x0401:
                        case 0x1401:
                            {
                                Device d = Head(request, ref p, out int address);
                                int points = request[p] | request[p + 1] << 8;
                                p += 2;
                                if (d == null || (bits && d.Bits == null) || !Fits(d, address, points, bits)) return EndCodeBadDevice;
                                if (command == 0x0401)
                                {
                                    data = bits ? ReadBits(d, address, points) : ReadWords(d, address, points);
                                }
                                else if (bits)
                                {
                                    if (request.Length != p + (points + 1) / 2) return EndCodeBadLength;
                                    // Four bits a point, the first of each byte in the high four bits.
                                    for (int i = 0; i < points; i++)
                                        d.Bits[address + i] = ((i % 2 == 0 ? request[p + i / 2] >> 4 : request[p + i / 2]) & 0x01) != 0;
                                }
                                else
                                {
                                    if (request.Length != p + points * 2) return EndCodeBadLength;
                                    for (int i = 0; i < points; i++)
                                        WriteWord(d, address + (d.Bits != null ? i * 16 : i), (ushort)(request[p + i * 2] | request[p + i * 2 + 1] << 8));
                                }
                                return 0;
                            }
                        case 0x1402:
                            {
                                // Word points, double word points; then each: device, value.
                                int words = request[p], doubleWords = request[p + 1];
                                p += 2;
                                var writes = new List<(Device, int, ushort)>();
                                for (int i = 0; i < words + doubleWords; i++)
                                {
                                    Device d = Head(request, ref p, out int address);
                                    int size = i < words ? 1 : 2;
                                    if (d == null || !Fits(d, address, size, false)) return EndCodeBadDevice;
                                    for (int w = 0; w < size; w++, p += 2)
                                        writes.Add((d, address + (d.Bits != null ? w * 16 : w), (ushort)(request[p] | request[p + 1] << 8)));
                                }
                                if (request.Length != p) return EndCodeBadLength;
                                foreach (var (d, address, value) in writes) WriteWord(d, address, value);
                                return 0;
                            }
                        default:
                            return EndCodeBadCommand;
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    return EndCodeBadLength;
                }
            }
        }

        /// <summary>
        /// Device number (three bytes) and device code.
        /// </summary>
        Device Head(byte[] request, ref int p, out int address)
        {
            address = request[p] | request[p + 1] << 8 | request[p + 2] << 16;
            byte code = request[p + 3];
            p += 4;
            return _devices.FirstOrDefault(x => x.Code == code);
        }

        static bool Fits(Device d, int address, int points, bool bits)
        {
            int span = d.Bits != null && !bits ? points * 16 : points;
            return points > 0 && address + span <= d.Size;
        }

        static byte[] ReadWords(Device d, int address, int points)
        {
            var data = new byte[points * 2];
            for (int i = 0; i < points; i++)
            {
                ushort value = ReadWord(d, address + (d.Bits != null ? i * 16 : i));
                data[i * 2] = (byte)value;
                data[i * 2 + 1] = (byte)(value >> 8);
            }
            return data;
        }

        static byte[] ReadBits(Device d, int address, int points)
        {
            var data = new byte[(points + 1) / 2];
            for (int i = 0; i < points; i++)
                if (d.Bits[address + i]) data[i / 2] |= (byte)(i % 2 == 0 ? 0x10 : 0x01);
            return data;
        }
    }
}

/*
 * Builds and parses packets made of a 32-byte header followed by a variable payload. Both are held
 * in one byte buffer that every property reads and writes in place by offset. Multi-byte fields
 * are stored least-significant byte first, and the protected helpers convert between that order
 * and machine values, rejecting offsets that run past the buffer. Request and response headers
 * share bytes 24 to 31, so which properties mean anything depends on Direction, and Service reads
 * a different byte for each direction. Callers set DataSize before writing payload bytes because
 * it resizes the buffer; GetBytes then stamps the fixed header bytes and returns the buffer.
 */
using System;
using System.Linq;
using System.Text;


namespace Cognex.PLCDirect
{
    public class MotoEthernetPacket
    {
        // 'public' due to unit test access
        public const int HeaderSize = 32;

        /// <summary>
        /// Whole packet buffer: header at bytes 0..31, payload from byte 32. In this class its
        /// length changes only in DataSize's setter and FromBytes, so it can disagree with the size
        /// field until DataSize is assigned again.
        /// </summary>
        protected byte[] m_data = new byte[HeaderSize];

        /// <summary>
        /// Translates a network format 16-bit unsigned value to the natural value of the machine unsigned 16-bit value
        /// </summary>
        protected ushort NetworkToUInt16(int start)
        {
            // start is a byte offset into the whole buffer, so the last valid start is Length - 2.
            if (start < 0 || start + 2 > m_data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // On a little-endian host the stored order already matches and the bytes are read
            // directly; otherwise the two bytes are copied out and reversed. Either way, stored
            // bytes 34 12 yield 0x1234.
            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt16(m_data, start);
            }
            else
            {
                return BitConverter.ToUInt16(m_data.Skip(start).Take(2).Reverse().ToArray(), 0);
            }
        }

        protected uint NetworkToUInt32(int start)
        {
            // Same bounds rule as the 16-bit reader, widened to four bytes.
            if (start < 0 || start + 4 > m_data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (BitConverter.IsLittleEndian)
            {
                return BitConverter.ToUInt32(m_data, start);
            }
            else
            {
                return BitConverter.ToUInt32(m_data.Skip(start).Take(4).Reverse().ToArray(), 0);
            }
        }

        protected void UInt16ToNetwork(ushort value, int start)
        {
            if (start < 0 || start + 2 > m_data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Writes the value low byte first, reversing BitConverter's output on big-endian hosts
            // so the buffer order does not depend on the machine.
            if (BitConverter.IsLittleEndian)
            {
                Array.Copy(BitConverter.GetBytes(value), 0, m_data, start, 2);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(value).Reverse().ToArray(), 0, m_data, start, 2);
            }
        }

        protected void UInt32ToNetwork(uint value, int start)
        {
            if (start < 0 || start + 4 > m_data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Copy(BitConverter.GetBytes(value), 0, m_data, start, 4);
            }
            else
            {
                Array.Copy(BitConverter.GetBytes(value).Reverse().ToArray(), 0, m_data, start, 4);
            }
        }

        /// <summary>
        /// Payload length in bytes, excluding the header, kept at bytes 6-7.
        /// </summary>
        public ushort DataSize
        {
            get => NetworkToUInt16(6);
            set
            {
                UInt16ToNetwork(value, 6);
                // Array.Resize keeps existing bytes and zero-fills or truncates. Setting 4 on a
                // fresh packet gives a 36-byte buffer with the header intact; reassigning the same
                // value resizes only when the buffer length disagrees.
                if (m_data.Length != HeaderSize + value)
                {
                    Array.Resize(ref m_data, HeaderSize + value);
                }
            }
        }

        /// <summary>
        /// Byte 10 decides whether bytes 24..31 are read as request or response fields.
        /// </summary>
        public PacketDirection Direction
        {
            get => (PacketDirection)m_data[10];
            set => m_data[10] = (byte)value;
        }

        /// <summary>
        /// Read-only here; it only gets a value through bytes copied in by FromBytes.
        /// </summary>
        public byte RequestID
        {
            get => m_data[11];
        }

        public UInt32 BlockNo
        {
            get
            {
                var result = NetworkToUInt32(12);
                // The top bit is dropped on read only: stored 0x80000005 reads as 5, while the
                // setter stores whatever full value it is given.
                if (result >= 0x80000000u)
                {
                    result -= 0x80000000u; // remove the MSBit of our 32-bit number, since it's supposed to be a number between 0 and 2^31-1.
                }
                return result;
            }
            set => UInt32ToNetwork(value, 12);
        }

        public MotoCommand CommandNo
        {
            get
            {
                return (MotoCommand)NetworkToUInt16(24);
            }
            set
            {
                // Setting a command marks the packet as a request, since in a response bytes 24-25
                // hold Service and Status.
                Direction = PacketDirection.Request;
                UInt16ToNetwork((ushort)value, 24);
            }
        }

        public ushort Instance
        {
            get
            {
                return NetworkToUInt16(26);
            }
            set
            {
                // Bytes 26-27 are AddedStatusSize in a response, so writing an instance also
                // forces request mode.
                Direction = PacketDirection.Request;
                UInt16ToNetwork(value, 26);
            }
        }

        /// <summary>
        /// Request field at byte 28, which is also the low byte of StatusWord1 in a response.
        /// </summary>
        public byte Attribute
        {
            get => m_data[28];
            set => m_data[28] = value;
        }

        public Service Service
        {
            // Request: byte 29. Response: byte 24 minus 0x80, so stored 0x82 reads as 0x02.
            get => Direction == PacketDirection.Request ? (Service)m_data[29] : ((Service)(m_data[24] - 0x80));
            set
            {
                if (Direction == PacketDirection.Request)
                {
                    m_data[29] = (byte)value;
                }
                else
                {
                    // Response values get 0x80 added unless already at or above it, so writing
                    // 0x02 or 0x82 both store 0x82 and read back 0x02.
                    if ((byte)value >= 0x80)
                    {
                        m_data[24] = (byte)value;
                    }
                    else
                    {
                        m_data[24] = (byte)((byte)value + 0x80);
                    }
                }
            }
        }

        public byte Status
        {
            get => m_data[25];
            set => m_data[25] = value;
        }

        public ushort AddedStatusSize
        {
            // Shares bytes 26-27 with Instance; meaningful only in a response.
            get => NetworkToUInt16(26);
            set => UInt16ToNetwork(value, 26);
        }

        public ushort StatusWord1
        {
            get => NetworkToUInt16(28);
            set => UInt16ToNetwork(value, 28);
        }

        public ushort StatusWord2
        {
            get => NetworkToUInt16(30);
            set => UInt16ToNetwork(value, 30);
        }

        public byte this[int i]
        {
            // Index 0 is buffer byte 32. Only the array's own bounds apply, so DataSize must be
            // large enough before writing.
            get => m_data[HeaderSize + i];
            set => m_data[HeaderSize + i] = value;
        }

        public ushort GetDataWord(int i)
        {
            // Payload word i comes from bytes 32+2i and 33+2i, low byte first; i = 1 reads bytes
            // 34-35.
            return NetworkToUInt16(HeaderSize + (i * 2));
        }

        public static MotoEthernetPacket FromBytes(byte[] input)
        {
            var result = new MotoEthernetPacket();
            // Returns null unless the input is at least 32 bytes and has YERC at 0-3 and '9' at
            // 16-23; a null input throws on input.Length. The buffer takes the full input length,
            // not the size stored at bytes 6-7.
            if (input.Length >= HeaderSize
                && input[0] == 'Y' && input[1] == 'E' && input[2] == 'R' && input[3] == 'C' // header validation
                && input[16] == '9' && input[17] == '9' && input[18] == '9' && input[19] == '9' // header validation
                && input[20] == '9' && input[21] == '9' && input[22] == '9' && input[23] == '9' // header validation
                )
            {
                if (result.m_data.Length != input.Length)
                {
                    Array.Resize(ref result.m_data, input.Length);
                }
                Array.Copy(input, result.m_data, result.m_data.Length);

                return result;
            }
            return null;
        }

        public byte[] GetBytes()
        {
            // Stamps the constant header bytes and returns the internal buffer itself, so later
            // changes to the returned array alter this packet and the other way round.
            m_data[0] = (byte)'Y';
            m_data[1] = (byte)'E';
            m_data[2] = (byte)'R';
            m_data[3] = (byte)'C';
            // Header size 32 is written as a 16-bit value across bytes 4-5, low byte first.
            m_data[4] = MotoEthernetPacket.HeaderSize;
            m_data[5] = 0;
            // Reassigning resizes the buffer to 32 plus the stored size, for example trimming a
            // longer received buffer down to its declared payload.
            DataSize = DataSize; // set datasize
            m_data[8] = 3;
            m_data[9] = 1;
            m_data[16] = (byte)'9';
            m_data[17] = (byte)'9';
            m_data[18] = (byte)'9';
            m_data[19] = (byte)'9';
            m_data[20] = (byte)'9';
            m_data[21] = (byte)'9';
            m_data[22] = (byte)'9';
            m_data[23] = (byte)'9';

            return m_data;
        }

        /// <summary>
        /// Goes through GetBytes, so it stamps the header the same way and hands out the live
        /// buffer.
        /// </summary>
        public static implicit operator byte[](MotoEthernetPacket p) => p.GetBytes();

        public override string ToString()
        {
            // Stamps the header so the dump shows the bytes that would be sent; this also resizes
            // the buffer to the declared DataSize.
            GetBytes();

            var sb = new StringBuilder();
            sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\t\"YERC\"" + Environment.NewLine, m_data[0], m_data[1], m_data[2], m_data[3]);
            sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\tHeader Size: {4}, Data Size: {5}" + Environment.NewLine, m_data[4], m_data[5], m_data[6], m_data[7], HeaderSize, DataSize);
            sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\t'3', Division, Ack, Request ID" + Environment.NewLine, m_data[8], m_data[9], m_data[10], m_data[11]);
            sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\tBlock No: {4}" + Environment.NewLine, m_data[12], m_data[13], m_data[14], m_data[15], BlockNo);
            sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\t\"9999\"" + Environment.NewLine, m_data[16], m_data[17], m_data[18], m_data[19]);
            sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\t\"9999\"" + Environment.NewLine, m_data[20], m_data[21], m_data[22], m_data[23]);

            // Bytes 24-31 are labelled according to Direction, matching which properties apply.
            if (Direction == PacketDirection.Request)
            {
                sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\tCommand No: {4} ({5}), Instance (Address): {6}" + Environment.NewLine, m_data[24], m_data[25], m_data[26], m_data[27], (ushort)CommandNo, CommandNo, Instance);
                sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\tAtrribute: {4}, Service: {5} ({6}), Padding" + Environment.NewLine, m_data[28], m_data[29], m_data[30], m_data[31], Attribute, (byte)Service, Service);
            }
            else
            {
                sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\tService: {4} ({5}), Status: {6}, Added Status Size: {7}, Padding" + Environment.NewLine, m_data[24], m_data[25], m_data[26], m_data[27], (byte)Service, Service, Status, AddedStatusSize);
                sb.AppendFormat("{0:X2} {1:X2} {2:X2} {3:X2}\tStatus Word 1: {4}, Status Word 2: {5}" + Environment.NewLine, m_data[28], m_data[29], m_data[30], m_data[31], StatusWord1, StatusWord2);
            }

            var hexFormat = "{0:X2} {1:X2} {2:X2} {3:X2}"; // we expect double words. ignore results of remaining bytes in array.
            var emptyFormat = "{0:X2} {1:X2}      "; // default case if we have extra padding
            // i counts payload words and steps by two, printing two words per line; an odd word
            // count leaves one word on the last line. DataSize 6 gives 3 words: i = 0 prints words
            // 0 and 1, and i = 2 prints word 2. An odd trailing byte is not printed.
            for (var i = 0; i < (DataSize / 2); i += 2)
            {
                if (i + 1 < DataSize / 2) // if not the last iteration...
                {
                    sb.AppendFormat(hexFormat + "\t({4}) ({5})" + Environment.NewLine, m_data[HeaderSize + (i * 2)], m_data[HeaderSize + 1 + (i * 2)], m_data[HeaderSize + 2 + (i * 2)], m_data[HeaderSize + 3 + (i * 2)], GetDataWord(i), GetDataWord(i + 1));
                }
                else
                {
                    sb.AppendFormat(emptyFormat + "\t\t({2})" + Environment.NewLine, m_data[HeaderSize + (i * 2)], m_data[HeaderSize + 1 + (i * 2)], GetDataWord(i));
                }
            }

            return sb.ToString();
        }

        public static MotoEthernetPacket CreateWritePacket(ushort startRegister, ushort[] values)
        {
            var result = new MotoEthernetPacket();

            result.Direction = PacketDirection.Request;
            result.CommandNo = MotoCommand.MutipleRegisterReadWrite;
            // Direction is already Request, so this writes byte 29; in response mode it would
            // overwrite byte 24, which holds CommandNo.
            result.Service = Service.Write;
            result.Instance = startRegister;
            // The payload is a 4-byte count plus 2 bytes per value, so 3 values give 10. This must
            // come before the indexer writes, which would otherwise run past the 32-byte buffer.
            result.DataSize = (ushort)(4 + (values.Length * 2));

            // The value count is written least-significant byte first.
            result[0] = (byte)((values.Length >> 0) & 0xFF);
            result[1] = (byte)((values.Length >> 8) & 0xFF);
            result[2] = (byte)((values.Length >> 16) & 0xFF);
            result[3] = (byte)((values.Length >> 24) & 0xFF);

            for (var i = 0; i < values.Length; i++)
            {
                // Each value is written low byte first, so values {0x1234} give the payload 01 00
                // 00 00 34 12.
                result[4 + (i * 2)] = (byte)((values[i] >> 0) & 0xFF);
                result[5 + (i * 2)] = (byte)((values[i] >> 8) & 0xFF);
            }

            return result;
        }

        public static MotoEthernetPacket CreateReadPacket(ushort startRegister, uint count)
        {
            // Read request whose payload is only the 32-bit count, low byte first: count 10 gives
            // 0A 00 00 00.
            var result = new MotoEthernetPacket();

            result.Direction = PacketDirection.Request;
            result.CommandNo = MotoCommand.MutipleRegisterReadWrite;
            result.Service = Service.Read;
            result.Instance = startRegister;
            result.DataSize = 4;

            result[0] = (byte)((count >> 0) & 0xFF);
            result[1] = (byte)((count >> 8) & 0xFF);
            result[2] = (byte)((count >> 16) & 0xFF);
            result[3] = (byte)((count >> 24) & 0xFF);

            return result;
        }
    }
}

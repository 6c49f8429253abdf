/*
 * Holds a PLC device address and the raw bytes read for it, and decodes those bytes into typed
 * values. The constructors set the device type, address and word size, either directly or by
 * parsing an address string with McProtocolBase.GetDeviceCode. Each Read method returns false, 0
 * or an empty string when Bytes is null or its length does not fit the type. BitConverter decodes
 * in the machine's byte order.
 */
using System;
using System.Text;
using System.Data;
using Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi;

namespace Cognex.VS.GC.FactoryFloorProtocol
{
    public class MCPLCData : IPLCSymbol
    {
        public MCPLCData()
        {

        }

        /// <summary>
        /// The defaults are D, 0 and WORD. A call with no arguments binds to the parameterless
        /// constructor, not to this one, and that constructor leaves all properties at their
        /// defaults.
        /// </summary>
        public MCPLCData(PlcDeviceType devictype = PlcDeviceType.D, int address = 0, DeviceSize numberOfWord = DeviceSize.WORD)
        {
            DeviceType = devictype;
            Address = address;
            DevicMemorySize = numberOfWord;
        }

        /// <summary>
        /// This overload does not set AddressStr; it stays null.
        /// </summary>
        public MCPLCData(string addressStr, DeviceSize numberOfWord = DeviceSize.WORD)
        {
            McProtocolBase.GetDeviceCode(addressStr, out PlcDeviceType deviceType, out int address);
            DeviceType = deviceType;
            Address = address;
            DevicMemorySize = numberOfWord;
        }

        public PlcDeviceType DeviceType { get; set; }
        public int Address { get; set; }

        public string AddressStr { get; set; }

        public DeviceSize DevicMemorySize { get; set; }

        public byte[] Bytes { get; set; }

        public int Offset { get; set; }

        public int Size { get; set; }

        public DatatypeId Datatype { get; set; }

        public string Name { get; set; }

        public Type Type { get; set; }

        public string Comment { get; set; }

        public object UserData { get; set; }

        public bool ReadBoolean()
        {
            // Offset is used here as a bit index. Past the end of Bytes the result is false.
            if (Bytes != null && Offset < Bytes.Length * 8)
            {
                // Only the first two bytes are combined, low byte first; a single byte stands
                // alone. Example: Bytes {0x04, 0x01} gives 0x0104, so Offset 2 and Offset 8 read
                // true. Offsets 16 and above always read false.
                var value = Bytes[0] + (Bytes.Length > 1 ? Bytes[1] << 8 : 0); //bit order network (low byte first 0 .. 15)
                // >> binds tighter than &, so the value is shifted first and then masked to its
                // lowest bit.
                var bit = value >> Offset & 1;
                if (bit > 0)
                    return true;
            }
            return false;
        }

        public byte ReadByte()
        {
            if (Bytes != null && Bytes.Length > 0)
            {
                return Bytes[0];
            }
            return 0;
        }

        public ushort ReadUInt16()
        {
            // The length must be exactly 2, so a 4-byte buffer gives 0. ReadInt16 instead accepts
            // any length of 2 or more.
            if (Bytes != null && Bytes.Length == 2)
            {
                return BitConverter.ToUInt16(Bytes, 0);
            }
            return 0;
        }

        public short ReadInt16()
        {
            // Any length of 2 or more is accepted. Only the first two bytes are decoded.
            if (Bytes != null && Bytes.Length > 1)
            {
                return BitConverter.ToInt16(Bytes, 0);
            }
            return 0;
        }

        public UInt32 ReadUInt32()
        {
            // The length must be exactly 4. Longer buffers give 0, the same as ReadInt32.
            if (Bytes != null && Bytes.Length == 4)
            {
                return BitConverter.ToUInt32(Bytes, 0);
            }
            return 0;
        }

        public int ReadInt32()
        {
            if (Bytes != null && Bytes.Length == 4)
            {
                return BitConverter.ToInt32(Bytes, 0);
            }
            return 0;
        }

        public string ReadAnsiString()
        {
            if (Bytes != null && Bytes.Length > 0)
            {
                try
                {
                    // Bytes above 0x7F become '?', and trailing zero bytes stay in the string as
                    // '\0' characters.
                    return Encoding.ASCII.GetString(Bytes);
                }
                catch { return string.Empty; }
            }
            return string.Empty;
        }

                
    }

}

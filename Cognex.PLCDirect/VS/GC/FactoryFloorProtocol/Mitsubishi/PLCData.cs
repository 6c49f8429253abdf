/*
 * A serializable PLC device value: its device type, address, word size and an integer value. The
 * Bytes property encodes the value at the width set by Size.
 */
using System;
using System.Text;

namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    [Serializable]
    public class PLCData
    {
        public PLCData(PlcDeviceType devictype = PlcDeviceType.D, int address = 0, DeviceSize numberOfWord = DeviceSize.WORD, int value = 0)
        {
            DeviceType = devictype;
            Address = address;
            Size = numberOfWord;
            Value = value;
        }

        public PLCData(string addressStr, DeviceSize numberOfWord = DeviceSize.WORD, int value = 0)
        {
            McProtocolBase.GetDeviceCode(addressStr, out PlcDeviceType deviceType, out int address);
            DeviceType = deviceType;
            Address = address;
            Size = numberOfWord;
            Value = value;
        }

        public PlcDeviceType DeviceType { get; set; }
        public int Address { get; set; }

        /// <summary>
        /// The address is padded to five digits. For example, type D with address 12 gives
        /// "D00012".
        /// </summary>
        public string AddressStr { get { return $"{DeviceType}{Address.ToString("D5")}"; } }

        public DeviceSize Size { get; set; }

        public int Value { get; set; }

        public byte[] Bytes
        {
            get
            {
                // WORD keeps only the low 16 bits. For example, Value 70000 is cast to Int16 as
                // 4464 and yields 2 bytes. DWORD yields 4 bytes, and any other size throws.
                switch (this.Size)
                {
                    case DeviceSize.WORD:
                        return BitConverter.GetBytes((Int16)this.Value);
                    case DeviceSize.DWORD:
                        return BitConverter.GetBytes(this.Value);
                    default:
                        throw new Exception("Invalid device size");
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    /// <summary>
    /// MC protocol client, binary code, 3E or 4E frame, to the connected station itself (network
    /// No. 0, PC No. 0xFF, I/O No. 0x03FF, station No. 0). Subclasses supply the transport; a
    /// reply with a nonzero end code throws.
    /// </summary>
    public abstract class McProtocolBase : IDisposable
    {
        const ushort kBatchRead = 0x0401;
        const ushort kBatchWrite = 0x1401;
        const ushort kRandomWrite = 0x1402;
        const ushort kWordUnits = 0x0000;
        const ushort kBitUnits = 0x0001;
        /// <summary>
        /// How long the PLC may take to answer, in units of 250 ms: 4 s.
        /// </summary>
        const ushort kMonitoringTimer = 0x0010;

        readonly McFrame _frame;
        int _serialNumber;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iHostName">host name</param>
        /// <param name="iPortNumber">port number</param>
        /// <param name="frame">command frame, 3E or 4E</param>
        protected McProtocolBase(string iHostName, int iPortNumber, McFrame frame = McFrame.MC3E)
        {
            HostName = iHostName;
            PortNumber = iPortNumber;
            _frame = frame;
        }

        protected string HostName { get; set; }
        protected int PortNumber { get; set; }

        /// <summary>
        /// Connect to the PLC
        /// </summary>
        public void Open()
        {
            DoConnect();
        }

        /// <summary>
        /// Disconnect from the PLC
        /// </summary>
        public void Close()
        {
            DoDisconnect();
        }

        public virtual void Dispose()
        {
            Close();
        }

        public abstract bool GetConnectionStatus();
        protected abstract void DoConnect();
        protected abstract void DoDisconnect();

        /// <summary>
        /// Send one request frame and return the reply frame.
        /// </summary>
        protected abstract byte[] Execute(byte[] iCommand);

        /// <summary>
        /// Splits a device name such as "D100", "M5" or "X1F" into device and number.
        /// </summary>
        /// <param name="iDeviceName">device name</param>
        /// <param name="oType">device</param>
        /// <param name="oAddress">device number</param>
        public static void GetDeviceCode(string iDeviceName, out PlcDeviceType oType, out int oAddress)
        {
            string name = (iDeviceName ?? "").Trim().ToUpperInvariant();
            // Two-letter devices first, so "SD10" is SD and not S; "BA0" is B 0xA0.
            for (int prefixLength = 2; prefixLength >= 1; prefixLength--)
            {
                if (name.Length <= prefixLength || !char.IsLetter(name[prefixLength - 1])) continue;
                if (!Enum.TryParse(name.Substring(0, prefixLength), out PlcDeviceType type) || !Enum.IsDefined(typeof(PlcDeviceType), type)) continue;

                string number = name.Substring(prefixLength);
                bool hex = type == PlcDeviceType.X || type == PlcDeviceType.Y || type == PlcDeviceType.B ||
                           type == PlcDeviceType.W || type == PlcDeviceType.SB || type == PlcDeviceType.SW;
                if (!int.TryParse(number, hex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.None, null, out int address))
                {
                    continue;
                }
                oType = type;
                oAddress = address;
                return;
            }
            throw new ArgumentException(string.Format("Invalid device name \"{0}\"", iDeviceName));
        }

        /// <summary>
        /// Batch read in word units (for a bit device, 16 points a word).
        /// </summary>
        /// <param name="iDeviceName">head device</param>
        /// <param name="iSize">number of words</param>
        /// <param name="oData">the words, two bytes each, low byte first</param>
        public void ReadDeviceBlock(string iDeviceName, int iSize, out byte[] oData)
        {
            oData = Request(kBatchRead, kWordUnits, Device(iDeviceName, iSize));
            if (oData.Length != iSize * 2)
            {
                throw new Exception(string.Format("MC protocol: {0} bytes read from {1}, {2} expected", oData.Length, iDeviceName, iSize * 2));
            }
        }

        /// <summary>
        /// Batch read in word units.
        /// </summary>
        public void ReadDeviceBlock(string iDeviceName, int iSize, out ushort[] oData)
        {
            ReadDeviceBlock(iDeviceName, iSize, out byte[] bytes);
            oData = new ushort[iSize];
            for (int i = 0; i < iSize; i++)
            {
                oData[i] = (ushort)(bytes[i * 2] | bytes[i * 2 + 1] << 8);
            }
        }

        /// <summary>
        /// Batch write in word units.
        /// </summary>
        /// <param name="iDeviceName">head device</param>
        /// <param name="iSize">number of words</param>
        /// <param name="iData">the words</param>
        public void WriteDeviceBlock(string iDeviceName, int iSize, ushort[] iData)
        {
            var data = new List<byte>(Device(iDeviceName, iSize));
            for (int i = 0; i < iSize; i++)
            {
                AddUInt16(data, iData[i]);
            }
            Request(kBatchWrite, kWordUnits, data.ToArray());
        }

        /// <summary>
        /// Batch write of bytes in word units, two bytes a word, low byte first; an odd last byte
        /// is padded with zero.
        /// </summary>
        /// <param name="iDeviceName">head device</param>
        /// <param name="iSize">number of bytes</param>
        /// <param name="iData">the bytes</param>
        public void WriteBytesDeviceBlock(string iDeviceName, int iSize, byte[] iData)
        {
            int words = (iSize + 1) / 2;
            var data = new List<byte>(Device(iDeviceName, words));
            data.AddRange(iData.Take(iSize));
            if (iSize % 2 != 0)
            {
                data.Add(0);
            }
            Request(kBatchWrite, kWordUnits, data.ToArray());
        }

        /// <summary>
        /// Batch read in bit units.
        /// </summary>
        /// <param name="iDeviceName">head device</param>
        /// <param name="iSize">number of points</param>
        /// <param name="oData">one value, 0 or 1, a point</param>
        public void GetBitDevice(string iDeviceName, int iSize, out ushort[] oData)
        {
            byte[] bytes = Request(kBatchRead, kBitUnits, Device(iDeviceName, iSize));
            if (bytes.Length != (iSize + 1) / 2)
            {
                throw new Exception(string.Format("MC protocol: {0} bytes read from {1}, {2} expected", bytes.Length, iDeviceName, (iSize + 1) / 2));
            }
            // Four bits a point, the first point of each byte in the high four bits.
            oData = new ushort[iSize];
            for (int i = 0; i < iSize; i++)
            {
                oData[i] = (ushort)((i % 2 == 0 ? bytes[i / 2] >> 4 : bytes[i / 2]) & 0x01);
            }
        }

        /// <summary>
        /// Batch write in bit units; a nonzero value sets the point.
        /// </summary>
        /// <param name="iDeviceName">head device</param>
        /// <param name="iSize">number of points</param>
        /// <param name="iData">one value a point</param>
        public void SetBitDevice(string iDeviceName, int iSize, ushort[] iData)
        {
            var data = new List<byte>(Device(iDeviceName, iSize));
            for (int i = 0; i < iSize; i += 2)
            {
                int high = iData[i] != 0 ? 0x10 : 0x00;
                int low = i + 1 < iSize && iData[i + 1] != 0 ? 0x01 : 0x00;
                data.Add((byte)(high | low));
            }
            Request(kBatchWrite, kBitUnits, data.ToArray());
        }

        /// <summary>
        /// Random write in word units: single words and double words at any devices, in one request.
        /// </summary>
        /// <param name="iWords">one-word values</param>
        /// <param name="iDoubleWords">two-word values, low word first</param>
        public void WriteRandomDeviceBlock(List<PLCData> iWords, List<PLCData> iDoubleWords)
        {
            var data = new List<byte>();
            data.Add((byte)iWords.Count);
            data.Add((byte)iDoubleWords.Count);
            foreach (var word in iWords)
            {
                AddDevice(data, word.DeviceType, word.Address);
                AddUInt16(data, (ushort)word.Value);
            }
            foreach (var doubleWord in iDoubleWords)
            {
                AddDevice(data, doubleWord.DeviceType, doubleWord.Address);
                AddUInt16(data, (ushort)doubleWord.Value);
                AddUInt16(data, (ushort)(doubleWord.Value >> 16));
            }
            Request(kRandomWrite, kWordUnits, data.ToArray());
        }

        /// <summary>
        /// Head device (number, three bytes, and device code) and number of points.
        /// </summary>
        static byte[] Device(string iDeviceName, int iPoints)
        {
            GetDeviceCode(iDeviceName, out PlcDeviceType type, out int address);
            var data = new List<byte>();
            AddDevice(data, type, address);
            AddUInt16(data, (ushort)iPoints);
            return data.ToArray();
        }

        static void AddDevice(List<byte> data, PlcDeviceType type, int address)
        {
            data.Add((byte)address);
            data.Add((byte)(address >> 8));
            data.Add((byte)(address >> 16));
            data.Add((byte)type);
        }

        static void AddUInt16(List<byte> data, ushort value)
        {
            data.Add((byte)value);
            data.Add((byte)(value >> 8));
        }

        static ushort ToUInt16(byte[] data, int index)
        {
            return (ushort)(data[index] | data[index + 1] << 8);
        }

        /// <summary>
        /// Sends one request and returns the reply's data, after the end code.
        /// </summary>
        byte[] Request(ushort command, ushort subcommand, byte[] requestData)
        {
            var frame = new List<byte>();
            ushort serialNumber = 0;
            if (_frame == McFrame.MC4E)
            {
                serialNumber = (ushort)Interlocked.Increment(ref _serialNumber);
                frame.AddRange(new byte[] { 0x54, 0x00 });
                AddUInt16(frame, serialNumber);
                frame.AddRange(new byte[] { 0x00, 0x00 });
            }
            else
            {
                frame.AddRange(new byte[] { 0x50, 0x00 });
            }
            frame.Add(0x00);                            // network No.
            frame.Add(0xFF);                            // PC No.
            AddUInt16(frame, 0x03FF);                   // request destination module I/O No.
            frame.Add(0x00);                            // request destination module station No.
            AddUInt16(frame, (ushort)(6 + requestData.Length)); // from the monitoring timer to the end
            AddUInt16(frame, kMonitoringTimer);
            AddUInt16(frame, command);
            AddUInt16(frame, subcommand);
            frame.AddRange(requestData);

            byte[] response = Execute(frame.ToArray());

            // The reply repeats the header with subheader 0xD0 (3E) or 0xD4 and the serial number
            // (4E); its data length counts from the end code to the end.
            int endCodeIndex = _frame == McFrame.MC4E ? 13 : 9;
            if (response == null || response.Length < endCodeIndex + 2)
            {
                throw new Exception("MC protocol: reply too short");
            }
            bool subheaderOk = _frame == McFrame.MC4E
                ? response[0] == 0xD4 && response[1] == 0x00 && ToUInt16(response, 2) == serialNumber
                : response[0] == 0xD0 && response[1] == 0x00;
            if (!subheaderOk)
            {
                throw new Exception("MC protocol: reply does not match the request");
            }
            int dataLength = ToUInt16(response, endCodeIndex - 2);
            if (dataLength < 2 || response.Length < endCodeIndex + dataLength)
            {
                throw new Exception("MC protocol: reply incomplete");
            }
            ushort endCode = ToUInt16(response, endCodeIndex);
            if (endCode != 0)
            {
                throw new Exception(string.Format("MC protocol: end code 0x{0:X4}", endCode));
            }
            return response.Skip(endCodeIndex + 2).Take(dataLength - 2).ToArray();
        }
    }
}

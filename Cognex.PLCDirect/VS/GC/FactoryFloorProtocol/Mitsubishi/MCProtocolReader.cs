using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Cognex.VS.GC.FactoryFloorProtocol;

namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi {
    /// <summary>
    /// reader class, has the same interface as the AmsReader
    /// </summary>
    public class MCProtocolReader : PLCReader
    {
        /// <summary>
        /// Upper bound reported by ReadPointMaxSize, used to split the polling list into pages: 96
        /// * 2 = 192.
        /// </summary>
        int kReadMaxSize = 96 * 2;
        /// <summary>
        /// Starts as an unconnected placeholder so IsConnected and Dispose can run before Connect
        /// sets a real host.
        /// </summary>
        McProtocolTcp _mcClient = new McProtocolTcp("", 0, McFrame.MC3E);
        /// <summary>
        ///     constructor for MC protocol reader object
        /// </summary>
        /// <param name="netID">PLC network address</param>
        /// <param name="port">port Number</param>
        /// <param name="model">command frame name, MC3E is used when it can't be parsed</param>
        /// 
        public MCProtocolReader(string netID, int port, string model)
        {
            // Fallback frame, kept when the model string is null, empty or not an McFrame name,
            // because Enum.Parse throws and the exception is swallowed.
            McFrame frame = McFrame.MC3E;
            try
            {
                frame = (McFrame)Enum.Parse(typeof(McFrame), model, true);
            }
            catch
            {
            }
            // Only stores host, port and frame; the TCP link is opened by Connect or lazily by the
            // first Execute.
            _mcClient = new McProtocolTcp(netID, port, frame);
            // Polling begins at construction, so readDataFromPLC must tolerate an empty or null
            // polling list.
            StartPollingThread();
        }
        public MCProtocolReader(int pollingInterval)
        {
            // This constructor keeps the placeholder client with an empty host, so polls fail
            // until Connect supplies an address.
            PollingInterval = pollingInterval;

            StartPollingThread();
        }



		/// <summary>
		/// Each call creates a new thread and overwrites pollingThread, so Dispose only stops the
		/// most recent one.
		/// </summary>
		public void StartPollingThread()
        {
            pollingThread = new Thread(pollDataWorker);
            pollingThread.Start();
        }

        protected override void sendDataToPLC()
        {

        }


		public override bool IsConnected
        {
            get
            {
                if (_mcClient == null) { return false; }

                return _mcClient.IsConnected;
            }
        }

        public int ReadPointMaxSize
        {
            get
            {
                return kReadMaxSize;
            }
        }
        

       
		/// <summary>
		///  Reads in the window of data from the PLC that we want to poll.
		/// </summary>
		/// <param name="isFirstRead"></param>
		protected override void readDataFromPLC(bool isFirstRead)
        {
            // Nothing to poll yet; returning here avoids taking the lock on a null list.
            if (_pollingDataList == null || _pollingDataList.Count == 0)
                return;

            // The lock guards iteration and in-place byte updates, so callers that add or remove
            // entries should hold the same lock.
            lock (_pollingDataList)
            {
                for(int i=0;i< _pollingDataList.Count;i++)
                {
                    byte[] retBytes = null;
                    if (_pollingDataList[i].Type.IsArray)
                    {
                        // Bytes was sized at registration as element size times element count, so
                        // it fixes how many bytes are kept from the reply.
                        int bytelen = _pollingDataList[i].Bytes.Length;
                        retBytes = new byte[bytelen];
                        TypeCode arrayType = Type.GetTypeCode(_pollingDataList[i].Type.GetElementType());
                        // Char and Boolean elements occupy one byte each in Bytes; unlisted
                        // element types also count as one byte.
                        int dataSizePerType = 1;
                        switch (arrayType)
                        {
                            case TypeCode.Char:
                                dataSizePerType = 1;
                                break;
                            case TypeCode.Boolean:
                                dataSizePerType = 1;
                                break;
                            case TypeCode.Int16:
                            case TypeCode.UInt16:
                                dataSizePerType = 2;
                                break;
                            case TypeCode.Int32:
                            case TypeCode.UInt32:
                                dataSizePerType = 4;
                                break;
                            default:
                                break;
                        }
                        // Size is in 16-bit words, so one read unit is Size * 2 bytes: 2 for WORD,
                        // 4 for DWORD entries.
                        int deviceTypeSizeInbyte = _pollingDataList[i].Size * 2;
                        // Number of read units needed to cover the buffer, rounded up, read as
                        // loopCnt * Size words. Example: 10 Int16 elements give a 20-byte Bytes for
                        // a WORD entry, so ceil(20 / 2) = 10 words are read.
                        int loopCnt = (int)Math.Ceiling((double)bytelen / (double)deviceTypeSizeInbyte);
                        byte[] tempBytes;

                        _mcClient.ReadDeviceBlock(_pollingDataList[i].AddressStr, loopCnt * _pollingDataList[i].Size, out tempBytes);
                        // Only the first bytelen bytes are copied; any extra bytes from the
                        // rounded-up read are dropped.
                        for(int j=0;j< retBytes.Length;j++)
                        {
                            retBytes[j] = tempBytes[j];
                        }
                    }
                    else
                    {
                        _mcClient.ReadDeviceBlock(_pollingDataList[i].AddressStr, _pollingDataList[i].Size, out retBytes);
                    }

                    // A null buffer means the earlier read failed, so the first good read is
                    // stored without raising a change notification.
                    if(_pollingDataList[i].Bytes == null)
                    {
                        _pollingDataList[i].Bytes = retBytes;
                    }
                    else
                    {
                        bool isTheSame = true;
                        // Compares over the stored length and updates in place, so reference
                        // holders see the new values; retBytes must be at least as long.
                        for (int j=0;j<_pollingDataList[i].Bytes.Count();j++)
                        {
                            if (_pollingDataList[i].Bytes[j] != retBytes[j])
                            {
                                _pollingDataList[i].Bytes[j] = retBytes[j];
                                isTheSame = false;
                            }
                        }

                        // One notification per entry per poll, however many bytes differed.
                        if (!isTheSame)
                            NotificationDataChange(_pollingDataList[i]);
                    }        
                }
            }
        }

        /// <summary>
        ///  gets the number of pages needed to read the polling list
        /// </summary>
        /// <returns> number of pages </returns>
        private int GetReadDataPageCount()
        {
            // Counts words: Boolean and Int16 take one, Int32 takes two, other types add nothing.
            int cnt = 0;
            for (int i = 0; i < _pollingDataList.Count; i++)
            {
                switch (Type.GetTypeCode(_pollingDataList[i].Type))
                {
                    case TypeCode.Boolean:
                        {
                            cnt += 1;
                        }
                        break;
                    case TypeCode.Int16:
                        {
                            cnt += 1;
                        }
                        break;
                    case TypeCode.Int32:
                        {
                            cnt += 2;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Always at least one page. Example: 200 words with a page size of 192 give 200 / 192
            // + 1 = 2.
            return cnt / ReadPointMaxSize + 1;
        }

       
        /// <summary>
        ///  process the turning bits off and on once the PLC has received them
        /// </summary>
        /// <param name="queue">queue of device address and data</param>
        /// <param name="checkQueue">BitWriteQueue checked, since we're making the binary write of the data</param>
        private void sendDataToPLC(Queue<PLCData> queue, Queue<PLCData> checkQueue = null)
        {

            // Writes are deferred while the check queue still holds items, so that queue drains
            // before this one.
            if (checkQueue != null && checkQueue.Count > 0)
                return;

            List<PLCData> QBuf = new List<PLCData>();

            // The queue is copied and cleared under its lock so producers are not blocked during
            // network writes.
            lock (queue)
            {
                if (queue.Count != 0)
                {
                    QBuf = queue.ToList();
                    queue.Clear();
                }
                else
                {
                    return;
                }
            }
    
            List<PLCData> QBuf_N = new List<PLCData>();
            List<PLCData> QBuf_D = new List<PLCData>();
            for (int i = 0; i < QBuf.Count; i++)
            {
                // M devices are bits and are written one at a time; any value above zero sets the
                // bit.
                if (QBuf[i].DeviceType == PlcDeviceType.M)
                {
                    ushort[] dat = new ushort[1];
                    dat[0] = (ushort)(QBuf[i].Value > 0 ? 1 : 0);
                    _mcClient.SetBitDevice(QBuf[i].AddressStr, 1, dat);
                }
                else
                {
                    // Words and double words are gathered and sent in one random write; other
                    // sizes are not written.
                    if(QBuf[i].Size == DeviceSize.WORD)
                    {
                        QBuf_N.Add(QBuf[i]);
                    }
                    if(QBuf[i].Size == DeviceSize.DWORD)
                    {
                        QBuf_D.Add(QBuf[i]);
                    }
                }
                
                
            }

            if(QBuf_N.Count > 0 || QBuf_D.Count > 0)
            {
                _mcClient.WriteRandomDeviceBlock(QBuf_N, QBuf_D);
            }
            
        }

        /// <summary>
        /// destructor for MC Client,  close the connection if the thread is still alive
        /// </summary>
        public override void Dispose()
        {
            // cleanup the thread
            if (pollingThread != null)
            {
                // Sets the stop flag and waits up to 100 ms for the poll loop before aborting the
                // thread.
                if (pollingThread.IsAlive)
                {
                    StopThread = true;
                    pollingThread.Join(100);

                    if (pollingThread != null && pollingThread.IsAlive)
                    {
                        pollingThread.Abort();
                    }
                }
            }

            // close out the MC Client
            if (_mcClient != null)
            {
                // The Disposed check keeps the client from being closed twice when Dispose is
                // called again.
                if(_mcClient.Disposed == false)
                {
                    _mcClient.Dispose();
                }
            }
        }

        /// <summary>
        /// tell the MC Client to make a connection
        /// </summary>
        /// <param name="netID">PLC network address</param>
        /// <param name="port">network port</param>
        public override void Connect(string netID, int port)
        {
            try
            {
                // A fresh client is created only when none exists; otherwise the existing frame
                // type is kept.
                if (_mcClient == null)
                {
                    _mcClient = new McProtocolTcp("", 0, McFrame.MC3E);
                }

                // An open link is closed first so Connect always starts a new session with the
                // given host and port.
                if (_mcClient.IsConnected)
                {
                    _mcClient.Close();
                }

                // Connection failures are swallowed here; callers must check IsConnected
                // afterwards.
                _mcClient.Connect(netID, port);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// tell the MC Client to make a connection
        /// </summary>
        /// <param name="netID">PLC network address</param>
        /// <param name="port">network port</param>
        /// <param name="cmdFrame">command frame</param>
        public  void Connect(string netID, int port, McFrame cmdFrame)
        {
            try
            {
                // An existing client is closed and replaced, so the link uses cmdFrame.
                if (_mcClient != null)
                {
                    _mcClient.Dispose();
                }
                _mcClient = new McProtocolTcp(netID, port, cmdFrame);

                if (_mcClient.IsConnected)
                {
                    _mcClient.Close();
                }

                _mcClient.Connect(netID, port);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// tell the MC Client to close the connection to the PLC
        /// </summary>
        public override void Close()
        {
            _mcClient.Close();
        }

        /// <summary>
        /// creates a MCPLCData object class using the address and data type, the PLCData object is used to 
        ///   in the processing of the polling list
        /// </summary>
        /// <param name="addressWithOffset">PLC address and optional Boolean Offset</param>
        /// <param name="dataType">System.Type</param>
        /// <returns>MCPLCData</returns>
        public override IPLCSymbol ReadSymbolInfo(string addressWithOffset, Type dataType)
        {
            // Addresses may carry a ".n" bit offset, which is stored on the result but not used
            // for the read.
            string addressOnly = addressWithOffset;
            int offset = 0;

            ExtractAddressAndOffset(addressWithOffset, out addressOnly, out offset);

            
            PlcDeviceType deviceType;
            int address;
            McProtocolBase.GetDeviceCode(addressOnly, out deviceType, out address);

            // Register width in 16-bit words: two for 32-bit types, one for everything else.
            int deviceSizeInWord = 1;
            TypeCode dataTypeCode = Type.GetTypeCode(dataType);

            // DINT types get treated differently than BOOL, INT, WORD register or D register
            switch (dataTypeCode)
            {
                case TypeCode.Boolean:
                    deviceSizeInWord = 1;
                    break;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    deviceSizeInWord = 1;
                    break;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    deviceSizeInWord = 2;
                    break;
                default:
                    break;
            }

            try
            {
                byte[] retBytes = null;
                // M devices are read as bits; the bit value is packed little-endian into two
                // bytes, matching a word read.
                if (dataTypeCode == TypeCode.Boolean && deviceType == PlcDeviceType.M)
                {
                    ushort[] b;
                    _mcClient.GetBitDevice(addressOnly, deviceSizeInWord, out b);

                    retBytes = new byte[2];
                    retBytes[0] = (byte)b[0];
                    retBytes[1] = (byte)(b[0] >> 8);
                }
                else
                {
                    // For words, Boolean reads the whole word; the bit is picked out later through
                    // Offset.
                    _mcClient.ReadDeviceBlock(addressOnly, deviceSizeInWord, out retBytes);
                }


                return new MCPLCData()
                {
                    Type = dataType,
                    Address = address,
                    Size = deviceSizeInWord,
                    Offset = offset,
                    Bytes = retBytes
                };
            }
            catch (Exception ex)
            {
                // implies that there's no valid data in the PLCData Object, so all updates will fire.
                return new MCPLCData()
                {
                    Type = dataType,
                    Address = address,
                    Size = deviceSizeInWord,
                    Offset = offset,
                    Bytes = null
                };
            }
        }

        /// <summary>
        /// creates a MCPLCData object class using the address and data type, the PLCData object is used to 
        ///   in the processing of the polling list
        /// </summary>
        /// <param name="addressWithOffset">PLC address and optional Boolean Offset</param>
        /// <param name="arrayDataType">System.Type</param>
        /// <param name="elementCount">number of array elements</param>
        /// <returns>MCPLCData</returns>
        public override IPLCSymbol ReadArraySymbolInfo(string addressWithOffset, Type arrayDataType, int elementCount)
        {
            string addressOnly = addressWithOffset;
            int offset = 0;

            ExtractAddressAndOffset(addressWithOffset, out addressOnly, out offset);

            PlcDeviceType deviceType;
            int address;
            McProtocolBase.GetDeviceCode(addressOnly, out deviceType, out address);

            // Item1 is bytes per element and Item2 is words per element; Item3 is not used here.
            var dataTypeSizes = GetDataTypeInByte(arrayDataType);
            int byteLenPerElement = dataTypeSizes.Item1;
            int wordPerElement = dataTypeSizes.Item2;

            int byteLen = byteLenPerElement * elementCount;// num of byte;
            byte[] retBytes = new byte[byteLenPerElement * elementCount];
            try
            {
                for (int i = 0; i < elementCount; i++)
                {
                    byte[] tempBytes = null;
                    // Each element is read by its own request at the next word address. Example:
                    // an Int32 array at D100 reads D100, D102, D104. One-byte elements are packed
                    // two a word, as written and polled: element i is byte i % 2 of word i / 2.
                    string addressName = deviceType.ToString() + (address + (byteLenPerElement == 1 ? i / 2 : wordPerElement * i));
                    _mcClient.ReadDeviceBlock(addressName, wordPerElement, out tempBytes);
                    switch (wordPerElement)
                    {
                        case 1:
                            {
                                for(int j = 0; j < 2; j++)
                                {
                                    // The bounds check covers Char and Boolean arrays, which keep
                                    // one byte per element while the reply holds two.
                                    if((i * byteLenPerElement + j) < retBytes.Length)
                                    {
                                        retBytes[i * byteLenPerElement + j] = tempBytes[(i * byteLenPerElement + j) % 2];
                                    }
                                }
                            }
                            break;
                        case 2:
                            {
                                for (int j = 0; j < 4; j++)
                                {
                                    if ((i * byteLenPerElement + j) < retBytes.Length)
                                    {
                                        retBytes[i * byteLenPerElement + j] = tempBytes[j];
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                return new MCPLCData()
                {
                    Type = arrayDataType,
                    Address = address,
                    Size = wordPerElement,
                    Offset = offset,
                    Bytes = retBytes
                };
            }
            catch (Exception ex)
            {
                // implies that there's no valid data in the PLCData Object, so all updates will fire.
                return new MCPLCData()
                {
                    Type = arrayDataType,
                    Address = address,
                    Size = wordPerElement,
                    Offset = offset,
                    Bytes = null
                };
            }
        }

        /// <summary>
        /// Returns bytes per element, words per element and the DeviceSize. Scalar Boolean takes
        /// two bytes but a Boolean array element takes one; unlisted types fall back to one byte,
        /// one WORD.
        /// </summary>
        private (int, int, DeviceSize) GetDataTypeInByte(Type arrayDataType)
        {
            int byteLenPerElement = 1;
            int deviceSize = 1;
            DeviceSize deviceSizeType = DeviceSize.WORD;
            if (arrayDataType.IsArray)
            {
                TypeCode dataTypeCode = Type.GetTypeCode(arrayDataType.GetElementType());
                switch (dataTypeCode)
                {
                    case TypeCode.Char:
                        byteLenPerElement = 1;
                        deviceSize = 1;
                        deviceSizeType = DeviceSize.WORD;
                        break;
                    case TypeCode.Boolean:
                        byteLenPerElement = 1;
                        deviceSize = 1;
                        deviceSizeType = DeviceSize.WORD;
                        break;
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                        byteLenPerElement = 2;
                        deviceSize = 1;
                        deviceSizeType = DeviceSize.WORD;
                        break;
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                        byteLenPerElement = 4;
                        deviceSize = 2;
                        deviceSizeType = DeviceSize.DWORD;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                TypeCode dataTypeCode = Type.GetTypeCode(arrayDataType);
                switch (dataTypeCode)
                {
                    case TypeCode.Boolean:
                        byteLenPerElement = 2;
                        deviceSize = 1;
                        deviceSizeType = DeviceSize.WORD;
                        break;
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                        byteLenPerElement = 2;
                        deviceSize = 1;
                        deviceSizeType = DeviceSize.WORD;
                        break;
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                        byteLenPerElement = 4;
                        deviceSize = 2;
                        deviceSizeType = DeviceSize.DWORD;
                        break;
                    default:
                        break;
                }
            }

            return (byteLenPerElement, deviceSize, deviceSizeType);
        }


        private void ExtractAddressAndOffset(string addressWithOffset, out string addressOnly, out int offset)
        {
            // Only "address.n" with exactly one dot yields an offset; a bad number or more dots
            // gives offset 0.
            string[] partList = addressWithOffset.Split('.');

            offset = 0;
            if (partList.Length == 2)
            {
                int.TryParse(partList[1], out offset);
            }

            // With extra dots the address is still only the text before the first dot.
            addressOnly = partList[0];
        }

        /// <summary>
        ///   Tries reading the PLC data if the hash number matches one of the symbols in the PollingDataList
        /// </summary>
        /// <param name="symbolHash">hash number, based on name and address</param>
        /// <param name="readSymbol">the corresponding read symbol</param>
        /// <returns>status</returns>
        public override SLMPErrorCode TryRead(Int32 symbolHash, out IPLCSymbol readSymbol)
        {

            if (_pollingDataList != null)
            {
                // Handles are GetHashCode values, so lookup depends on MCPLCData hashing stably
                // while in the list.
                int idx = _pollingDataList.FindIndex(delegate (MCPLCData d) {
                    return d.GetHashCode() == symbolHash;
                });

                if (idx >= 0)
                {
                    readSymbol = _pollingDataList[idx];
                }
                else
                {
                    readSymbol = null;
                    return SLMPErrorCode.InternalError;
                }
            }
            else
            {
                readSymbol = null;
                return SLMPErrorCode.InternalError;
            }

            return SLMPErrorCode.NoError;
        }

        /// <summary>
        /// Write some data to the PLC, RW = read write data.
        /// uses mc protocol write word function
        /// 
        /// </summary>
        /// <param name="addressWithOffset">Plc address</param>
        /// <param name="dataType">System.Type, should conform to PLC data type</param>
        /// <param name="value">data to be sent to the PLC</param>
        public override void WriteSymbol(string addressWithOffset, Type dataType, object value)
        {
            string addressOnly = addressWithOffset;
            int offset = 0;

            ExtractAddressAndOffset(addressWithOffset, out addressOnly, out offset);

            PlcDeviceType deviceType;
            int address;
            McProtocolBase.GetDeviceCode(addressOnly, out deviceType, out address);

            int deviceSizeInWord = 1;
            ushort[] dat = new ushort[1];

            // For arrays only char[] (ASCII, one byte per char) and string (UTF-16, two bytes per
            // char) are written; other values are ignored.
            if (dataType.IsArray)
            {
                deviceSizeInWord = GetDataTypeInByte(dataType).Item2;
                byte[] buf = null;
                char[] tempChars = value as char[];
                if (tempChars != null)
                {
                    buf = Encoding.ASCII.GetBytes(tempChars);

                }
                else
                {
                    string temp = value as string;
                    if (temp != null)
                    {
                        buf = Encoding.Unicode.GetBytes(temp);
                    }
                }
                if (buf != null)
                {
                    // The length passed is in bytes, not words.
                    _mcClient.WriteBytesDeviceBlock(addressOnly, buf.Length, buf);
                }
                return;
            }

            // DINT types get treated differently than BOOL, INT, WORD register or D register
            TypeCode dataTypeCode = Type.GetTypeCode(dataType);
            switch (dataTypeCode)
            {
                case TypeCode.Boolean:
                    {
                        bool rValue = (bool)value;
                        deviceSizeInWord = 1;
                        dat[0] = (ushort)(rValue ? 1 : 0);
                    }
                    break;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    {
                        deviceSizeInWord = 1;
                        dat[0] = (ushort)Convert.ToInt32(value);
                    }
                    break;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    {
                        deviceSizeInWord = 2;
                        dat = new ushort[2];
                        // Low word first, then high word, matching the two-word layout of 32-bit
                        // registers.
                        uint dValue = unchecked((uint)Convert.ToInt64(value));
                        dat[0] = (ushort)dValue;
                        dat[1] = (ushort)(dValue >> 16);
                    }
                    break;
                default:
                    break;
            }

            // Bit devices take the value directly, with no word read-modify-write below.
            if (dataTypeCode == TypeCode.Boolean && deviceType == PlcDeviceType.M)
            {
                //write one word data to one bit device
                _mcClient.SetBitDevice(addressOnly, deviceSizeInWord, dat);
                return;
            }

            // Read-modify-write: only the bit at Offset changes and the other 15 bits of the word
            // are kept. Example: word 0x0004 with offset 0 set becomes 0x0005.
            if (dataTypeCode == TypeCode.Boolean)
            {
                //set or clear the bit at the offset within the word
                ushort[] b;
                _mcClient.ReadDeviceBlock(addressOnly, deviceSizeInWord, out b);

                bool buf = (bool)value;
                dat[0] = b[0];

                if (buf == true)
                {
                    dat[0] = ((ushort)(b[0] | (1 << offset)));
                }
                else
                {
                    dat[0] = ((ushort)(b[0] & ~(1 << offset)));
                }

            }

                

            // For a Boolean this writes the word produced above.
            _mcClient.WriteDeviceBlock(addressOnly, deviceSizeInWord, dat);
        }

        /// <summary>
        /// AddDeviceNotification: initialize the notification by adding it to the list 
        ///   of addresses to be polled
        /// </summary>
        /// <param name="variableName">variable name, used to find an existing entry</param>
        /// <param name="address">PLC address</param>
        /// <param name="objType">Plc data type</param>
        /// <param name="elementCount">number of elements, used to size the data buffer</param>
        /// <param name="sizeInBytes">size in bytes</param>
        /// <param name="handle">Handle associated with the PLC address</param>
        /// <param name="callbackItem">callback delgate - when the  PLC data changes, this delegate is called</param>
        /// <returns></returns>
        public SLMPErrorCode TryAddDeviceNotification(string variableName, string address, Type objType, int elementCount, int sizeInBytes, out int handle, Object callbackItem)
        {
            string addressOnly;
            int offset;
            ExtractAddressAndOffset(address, out addressOnly, out offset);

            PlcDeviceType deviceType;
            int addr;
            McProtocolBase.GetDeviceCode(addressOnly, out deviceType, out addr);

            if (_pollingDataList == null)
            {
                _pollingDataList = new List<MCPLCData>();
            }

            // Names are unique in the list; a repeated name returns the existing handle and
            // ignores the new arguments.
            if (!_pollingDataList.Any(x => x.Name == variableName))
            {
                var dataTypeSizes = GetDataTypeInByte(objType);
                int byteLenPerElement = dataTypeSizes.Item1;
                // Pre-sizing Bytes sets how many bytes the poll keeps and compares; zero elements
                // give an empty buffer with no notifications.
                int byteLen = byteLenPerElement * elementCount;

                var memData = new MCPLCData()
                {
                    Name = variableName,
                    DeviceType = deviceType,
                    Address = addr,
                    AddressStr = addressOnly,
                    Offset = offset,
                    Size = dataTypeSizes.Item2,
                    Type = objType,
                    Bytes = new byte[byteLen],
                    UserData = callbackItem
                };


                // The handle is the hash of the new entry, used later by TryRead and
                // TryDeleteDeviceNotification.
                handle = memData.GetHashCode();
                lock (_pollingDataList)
                {
                    _pollingDataList.Add(memData);
                }
            }
            else
            {
                int idx = _pollingDataList.FindIndex(delegate (MCPLCData d)
                {
                    return d.Name == variableName;
                });

                if (idx >= 0)
                {
                    handle = _pollingDataList[idx].GetHashCode();
                    return SLMPErrorCode.NoError;
                }
                else
                {
                    handle = -1;
                    return SLMPErrorCode.InternalError;
                }
            }

            return SLMPErrorCode.NoError;
        }
        /// <summary>
        /// remove the address from the polling list
        /// </summary>
        /// <param name="handle">handle associated with the PLC address</param>
        public SLMPErrorCode TryDeleteDeviceNotification(Int32 handle)
        {

            // A null list is reported as success, but an unknown handle on an existing list
            // returns InternalError.
            if (_pollingDataList != null)
            {
                int idx = _pollingDataList.FindIndex(delegate (MCPLCData d)
                {
                    return d.GetHashCode() == handle;
                });

                if (idx >= 0)
                {
                    lock (_pollingDataList)
                    {
                        _pollingDataList.RemoveAt(idx);
                    }
                }
                else
                {
                    return SLMPErrorCode.InternalError;
                }
            }

            return SLMPErrorCode.NoError;
        }
    }
}

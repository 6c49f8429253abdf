/*
 * Exchanges 16-bit IO words with a Motoman robot over UDP. One worker thread owns the socket. When
 * it wakes from the poll timer or its wait timeout, it sends each queued read or write, then reads
 * all registered inputs, one request per run of consecutive addresses. Each exchange waits up to 1
 * s for a reply and sets the connection state from the outcome. CogMotoIOItem caches one word,
 * maps bool tags onto its bits and queues itself; its Read and BlockingWrite block until the
 * worker raises InputChanged or WrittenToPLC, or 1 s passes.
 */
using RalveLix.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace Cognex.PLCDirect
{
    public class CogMotoServer : RobotServer
    {
        #region Enums
        /// <summary>
        /// Tells the worker which request to send when it dequeues an item.
        /// </summary>
        public enum Actions
        {
            ReadValue,
            WriteValue
        } //end Actions enum

        /// <summary>
        /// GetPLCModels returns these names, so DX100 is the only model offered.
        /// </summary>
        public enum Models
        {
            DX100
        } // end Models enum
        #endregion Enums

        #region Events
        public event EventHandler InputChanged;
        #endregion Events

        /// <summary>
        /// Set by the poll timer to wake the worker. The worker resets it before processing, so a
        /// tick during a pass causes another pass at once.
        /// </summary>
        private ManualResetEvent somethingChanged = new ManualResetEvent(false);
        /// <summary>
        /// Stays set after StopComms until the next StartComms has joined the old worker and resets
        /// it.
        /// </summary>
        private ManualResetEvent terminate = new ManualResetEvent(false);
        private ManualResetEvent waiting = new ManualResetEvent(false);
        /// <summary>
        /// Any thread can add to it through Enqueue; only the worker drains it.
        /// </summary>
        private ConcurrentQueue<CogMotoIOItem> m_queue = new ConcurrentQueue<CogMotoIOItem>();
        /// <summary>
        /// Created by each worker in _Run; all sends and receives happen on the worker thread.
        /// </summary>
        private Socket m_socket;
        private System.Timers.Timer m_pollTimer;
        private System.Threading.Thread m_thread;
        /// <summary>
        /// _inputs is locked whenever it is changed or copied, because the worker polls it;
        /// _outputs is only added to and removed from.
        /// </summary>
        private List<CogMotoIOItem> _inputs = new List<CogMotoIOItem>();
        private List<CogMotoIOItem> _outputs = new List<CogMotoIOItem>();

        #region Constructors
        public CogMotoServer()
        {
            TagHelper = new MotoTagHelper();
        }
        #endregion Constructors

        #region Properties
        public override PLCType PLCType
        {
            get
            {
                return PLCType.Motoman;
            }

            [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
            set
            {
                // Intentionally left blank
            }
        }
        #endregion Properties

        #region Methods
        public override string[] GetPLCModels()
        {
            return Enum.GetNames(typeof(Models));
        }

        #region Startup/shutdown methods
        /// <summary>
        /// Reports connected at once without contacting the robot; the first exchange on the worker
        /// thread sets the real state. The thread is created once and started only while it is
        /// unstarted; after StopComms the stopped worker is waited for and a new one is made.
        /// </summary>
        public override void StartComms()
        {
            // A terminate that is still set means StopComms ran. Join waits for that worker to
            // leave its loop, and terminate is reset only afterwards, because resetting earlier
            // could keep the old worker running beside the new one.
            if (terminate.WaitOne(0))
            {
                m_thread?.Join();
                m_thread = null;
                // The new worker makes its own timer and socket.
                m_pollTimer?.Dispose();
                m_socket?.Close();
                terminate.Reset();
            }
            if (m_thread == null)
            {
                m_thread = new Thread(this._Run)
                {
                    Name = "PLC_Motoman"
                };
            }
            // Starting an already started thread throws, so a repeated StartComms without
            // StopComms leaves the running worker alone.
            if (m_thread != null && m_thread.ThreadState == ThreadState.Unstarted)
            {
                m_thread.Start();
            }

            Initialized = true;
            SetConnected(true, PLCDisconnectReason.Unknown);
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void Tag_InputChanged(object sender, EventArgs e)
        {
            if (InputChanged != null)
            {
                InputChanged(sender, e);
            }
        }

        /// <summary>
        /// Only signals the worker, which exits on its next wake. The worker is not joined here, but
        /// by the next StartComms.
        /// </summary>
        public override void StopComms()
        {
            terminate.Set();
            SetConnected(false, PLCDisconnectReason.RequestedStop);
        }
        #endregion Startup/shutdown methods


        private void _Run()
        {
            // Created here, on the worker, so each new worker after a restart gets its own socket
            // and timer.
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_pollTimer = new System.Timers.Timer();
            m_pollTimer.Interval = _pollingPeriod;
            m_pollTimer.Elapsed += PollTimer_Elapsed;
            m_pollTimer.Start();

            somethingChanged.Set();     // Trigger an immediate pass through the loop
            while (true)
            {
                // Wait for a queued item or check for inputs after the polling period
                waiting.Set();
                // Wakes on the timer signal, on StopComms, or after _pollingPeriod ms at the
                // latest. Enqueue does not signal, so queued requests wait for the next wake.
                WaitHandle.WaitAny(new WaitHandle[] { somethingChanged, terminate }, _pollingPeriod);

                // Are we asked to shut down?
                if (terminate.WaitOne(0)) return;

                // Process the queue of actions
                somethingChanged.Reset();
                waiting.Reset();
                CogMotoIOItem item;
                // The queue is drained before polling, so requested writes go out ahead of the
                // input reads of the same pass.
                while (m_queue.TryDequeue(out item))
                {
                    if (item.Action == Actions.WriteValue)
                        _WriteIO(item);
                    else if (item.Action == Actions.ReadValue)
                        _ReadIO(item);
                }

                // Check inputs
                if (_inputs.Count > 0)
                    _Poll();


                // Restart the timer
                m_pollTimer.Stop();
                // Connected reflects the last exchange of this pass, so a pass with a missed reply
                // switches the restarted timer to the 1000 ms interval.
                if (Connected)
                {
                    m_pollTimer.Interval = _pollingPeriod;
                }
                else
                {
                    m_pollTimer.Interval = 1000;    // Try to reconnect after 1 second if we got disconnected 
                }
                m_pollTimer.Start();
            }
        }

        private void PollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            somethingChanged.Set();
        }

        /// <summary>
        /// Reads an IO point from the robot.  The communication must be started before this can be called successfully.
        /// </summary>
        private void _ReadIO(CogMotoIOItem item)
        {
            // A send failure marks the item bad but leaves the connection state alone; only a
            // missed reply marks the robot disconnected.
            EndPoint ep = GetRobotEndPoint();
            UInt16 addr = item.Address;
            UInt32 count = 1;
            MotoEthernetPacket pack = MotoEthernetPacket.CreateReadPacket(addr, count);
            try
            {
                m_socket.SendTo(pack, ep);
            }
            catch (Exception e) when (e is SocketException || e is ArgumentNullException)
            {
                item.Quality = false;
                return;
            }
            EndPoint epFrom = ep;
            // Room for a one-word answer: 36 + 2 × 1 = 38 bytes.
            Byte[] bytesIn = new byte[36 + 2 * count];
            try
            {
                // ReceiveTimeout is in milliseconds; a timeout throws SocketException, which
                // counts as a lost connection.
                m_socket.ReceiveTimeout = 1000;
                m_socket.ReceiveFrom(bytesIn, ref epFrom);
                SetConnected(true, PLCDisconnectReason.Unknown);
            }
            catch (SocketException)
            {
                SetConnected(false, PLCDisconnectReason.ConnectionLost);
                item.Quality = false;
                return;
            }

            MotoEthernetPacket ansPack = MotoEthernetPacket.FromBytes(bytesIn);
            // Accepts only an answer with status 0 whose data size is 4 plus 2 per word, 6 for one
            // word. The value is taken with GetDataWord starting at index 2.
            if (ansPack.Direction == PacketDirection.Answer && ansPack.Status == 0 && ansPack.DataSize == 4 + 2 * count)
            {
                for (int jj = 2; jj < count + 2; jj++)
                {
                    UInt16 value = ansPack.GetDataWord(jj);
                    // Assigning Value raises InputChanged on a change, or on the first assignment
                    // after Read cleared m_firstWritten, which releases the waiting Read.
                    item.Quality = true;
                    item.Value = value;
                }
            }
            else
            {
                // A wrong or failed answer keeps the old Value and raises no event, so a waiting
                // Read times out.
                item.Quality = false;
            }
        }

        /// <summary>
        /// Writes an IO point to the robot.  The communication must be started before this can be
        /// called successfully.
        /// </summary>
        private void _WriteIO(CogMotoIOItem item)
        {
            EndPoint ep = GetRobotEndPoint();

            // Sends the item's current cached word. If Write ran again before the worker got here,
            // the latest word is sent once for each queued entry.
            MotoEthernetPacket writeWordPack = MotoEthernetPacket.CreateWritePacket(item.Address, new UInt16[] { item.Value });
            try
            {
                m_socket.SendTo(writeWordPack, ep);
            }
            catch (Exception e) when (e is SocketException || e is ArgumentNullException)
            {
                // A failed send leaves Written false and raises nothing, so BlockingWrite times
                // out and sets Quality false.
                return;
            }
            // Only the header is read back; its Direction and Status decide success.
            Byte[] bytesIn = new byte[MotoEthernetPacket.HeaderSize];
            EndPoint epFrom = ep;
            try
            {
                m_socket.ReceiveTimeout = 1000;
                m_socket.ReceiveFrom(bytesIn, ref epFrom);
                SetConnected(true, PLCDisconnectReason.Unknown);
            }
            catch (SocketException)
            {
                SetConnected(false, PLCDisconnectReason.ConnectionLost);
                return;
            }
            MotoEthernetPacket ansPack = MotoEthernetPacket.FromBytes(bytesIn);
            // Setting Written true raises WrittenToPLC; a non-zero status leaves it false.
            if (ansPack.Direction == PacketDirection.Answer && ansPack.Status == 0)
            {
                item.Written = true;
            }
        }
        #endregion Methods

        /// <summary>
        /// Accepts "a.b.c.d" with an optional ":port", and defaults to port 10040. Returns null
        /// when the text does not match, and a send to it fails like one to an unreachable robot.
        /// An octet above 255 fails to parse and stays 0. A port above 65535 stays 10040.
        /// </summary>
        private System.Net.IPEndPoint GetRobotEndPoint()
        {
            string p = @"^(\d+).(\d+).(\d+).(\d+)(?::(\d+))?$";
            byte[] IPAddr = new byte[4];
            int port = 10040;
            byte byteTest;
            int intTest;

            // Parsed on every request, so a changed PLCAddress applies to the next exchange
            // without a restart.
            Regex regex = new Regex(p);
            Match match = regex.Match(this.PLCAddress);
            if (!match.Success || match.Groups.Count < 6)
                return null;

            if (match.Groups[1].Length > 0 && byte.TryParse(match.Groups[1].Value, out byteTest))
                IPAddr[0] = byteTest;
            if (match.Groups[2].Length > 0 && byte.TryParse(match.Groups[2].Value, out byteTest))
                IPAddr[1] = byteTest;
            if (match.Groups[3].Length > 0 && byte.TryParse(match.Groups[3].Value, out byteTest))
                IPAddr[2] = byteTest;
            if (match.Groups[4].Length > 0 && byte.TryParse(match.Groups[4].Value, out byteTest))
                IPAddr[3] = byteTest;
            if (match.Groups[5].Length > 0 && Int32.TryParse(match.Groups[5].Value, out intTest) && intTest <= IPEndPoint.MaxPort)
                port = intTest;


            return new IPEndPoint(new IPAddress(IPAddr), port);     // Use defaults if error
        }

        /// <summary>
        /// Only queues the item; the worker sends it on its next wake. The same item can be queued
        /// more than once.
        /// </summary>
        public void Enqueue(CogMotoIOItem item)
        {
            m_queue.Enqueue(item);
        }

        /// <summary>
        /// Splits sorted, distinct values into runs of consecutive numbers: [3,4,5,9,10] gives
        /// [[3,4,5],[9,10]]. The -1 start makes the first value open the first run, and an empty
        /// list gives no runs. A duplicate would start a new run, since 4 + 1 is not 4.
        /// </summary>
        private List<List<int>> GroupConsecutive(List<int> sortedValues)
        {
            List<List<int>> list = new List<List<int>>();
            List<int> subList = new List<int>();
            int i = -1;


            foreach (int m in sortedValues)
            {
                if (i == -1 || i + 1 == m)
                {
                    subList.Add(m);
                }
                else
                {
                    list.Add(subList);
                    subList = new List<int> { };
                    subList.Add(m);
                }
                i = m;
            }
            // Adds the last run, which the loop itself never adds.
            if (subList.Count > 0)
                list.Add(subList);

            return list;
        }

        /// <summary>
        /// Reads all the inputs currently registered with the robot communication.
        /// </summary>
        private void _Poll()
        {
            EndPoint ep = GetRobotEndPoint();

            // Tags are bound and deleted on other threads while the worker polls, so it reads a copy.
            CogMotoIOItem[] inputs;
            lock (_inputs) inputs = _inputs.ToArray();

            // Get a sorted list of all addresses needed to read
            List<int> addrs = inputs.Select(x => Convert.ToInt32(x.Address)).OrderBy(x => x).Distinct().ToList();

            // Produce a list of consecutive addresses
            var groupedItems = GroupConsecutive(addrs);

            // Sends one read request per run. For example, addresses 3, 4, 5 and 9 give a 3-word
            // read from 3 and a 1-word read from 9.
            foreach (var group in groupedItems)
            {
                var readStart = group.First();
                var readEnd = group.Last();

                MotoEthernetPacket readPacket = MotoEthernetPacket.CreateReadPacket((ushort)readStart, (uint)(readEnd - readStart + 1));
                try
                {
                    m_socket.SendTo(readPacket, ep);
                }
                catch (Exception e) when (e is SocketException || e is ArgumentNullException)
                {
                    // A failed send skips only this run; later runs are still tried.
                    continue;
                }
                EndPoint epFrom = ep;
                // 36 bytes plus 2 per word: 42 for the run 3..5.
                Byte[] bytesIn = new byte[36 + 2 * (readEnd - readStart + 1)];
                try
                {
                    m_socket.ReceiveTimeout = 1000;
                    m_socket.ReceiveFrom(bytesIn, ref epFrom);
                    SetConnected(true, PLCDisconnectReason.Unknown);
                }
                catch (SocketException)
                {
                    SetConnected(false, PLCDisconnectReason.ConnectionLost);
                    // Each run without a reply waits up to the 1 s timeout, so while the robot is
                    // unreachable a pass takes about one second per run.
                    continue;
                }

                MotoEthernetPacket ansPack = MotoEthernetPacket.FromBytes(bytesIn);
                // Expects 4 + 2 × words data bytes, 10 for 3..5; otherwise the items in the run
                // keep their old Value and Quality.
                if (ansPack.Direction == PacketDirection.Answer && ansPack.Status == 0 && ansPack.DataSize == 4 + 2 * (readEnd - readStart + 1))
                {
                    for (int jj = 2; jj < (readEnd - readStart + 1) + 2; jj++)
                    {
                        // Data word jj maps to address readStart + jj − 2: for start 3, words 2, 3
                        // and 4 are addresses 3, 4 and 5.
                        int address = readStart + (jj - 2);
                        UInt16 value = ansPack.GetDataWord(jj);

                        // Every item on that address gets the word, such as several bool tags on
                        // different bits of one word.
                        foreach (CogMotoIOItem item in inputs.Where(x => x.Address == address))
                        {
                            item.Quality = true;
                            item.Value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Input and Output tags are removed from a list. In every case the tag's PLCTag is
        /// cleared, and true means an item was bound.
        /// </summary>
        public override bool DeleteItem(IPLCClient client, Tag tag)
        {
            if (tag == null)
                return false;

            CogMotoIOItem item = tag.PLCTag as CogMotoIOItem;
            if (item != null)
            {
                if (tag.Direction == TagDirection.Input)
                {
                    item.InputChanged -= tag.PLCTag_DataChanged;
                    tag.ValueChanged -= client.OnInputChanged;
                    // Locked because the worker copies _inputs in _Poll.
                    lock (_inputs) _inputs.Remove(item);
                }
                else if (tag.Direction == TagDirection.Output)
                {
                    _outputs.Remove(item);
                }
                tag.PLCTag = null;
                return true;
            }
            tag.PLCTag = null;
            return false;
        }

        public override bool CreateOrUpdateItem(IPLCClient client, Tag tag, bool shouldRead)
        {
            if (tag == null)
                return false;
            UInt16 addr;
            // The address is checked before the old item is deleted, so an unparsable address
            // leaves any earlier binding in place.
            string plcAddress = TagHelper.PLCAddressFromUserAddress(tag);
            if (string.IsNullOrWhiteSpace(plcAddress) || !UInt16.TryParse(plcAddress , out addr))
                return false;

            DeleteItem(client, tag);
            if (String.IsNullOrWhiteSpace(tag.Address))
                return false;

            // Only int, word and bool tags are supported; any other type throws after the old item
            // has already been deleted.
            if (tag is IntTag || tag is WordTag || tag is BoolTag)
            {
                tag.PLCTag = new CogMotoIOItem(this) { Address = addr };
            }
            else
                throw new InvalidCastException("Tag DataType: " + tag.GetType()?.ToString() + " not available in Server.");

            CogMotoIOItem item = tag.PLCTag as CogMotoIOItem;
            if (item != null)
            {
                tag.PLC = client;

                if (tag.Direction == TagDirection.Input)
                {
                    item.InputChanged += tag.PLCTag_DataChanged;
                    tag.ValueChanged += client.OnInputChanged;
                    item.Direction = TagDirection.Input;
                    lock (_inputs) _inputs.Add(item);
                }
                else if (tag.Direction == TagDirection.Output)
                {
                    item.Direction = TagDirection.Output;
                    _outputs.Add(item);
                }

                // Read blocks up to 1 s until the worker answers, and the result is the item's
                // Quality. Outputs are read through the same queue. Without shouldRead, any
                // created item returns true.
                if (shouldRead)
                {
                    try
                    {
                        item.Read();
                        return item.Quality;
                    }
                    catch (Exception) { }
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing to push: the worker reads _pollingPeriod on every pass, so a change applies from
        /// the next wait and timer restart.
        /// </summary>
        public override void OnPollingPeriodChanged()
        {
        }
    }

    /// <summary>
    /// Holds one tag's 16-bit robot word and the request the worker should make for it; _Poll
    /// updates every item with the same address.
    /// </summary>
    public class CogMotoIOItem
    {
        /// <summary>
        /// The latest word from the robot, or the word Write composed before queuing.
        /// </summary>
        ushort m_value = 0;
        bool m_firstWritten = false;

        #region Events
        public event EventHandler InputChanged;
        public event EventHandler WrittenToPLC;
        #endregion Events

        #region Properties
        public ushort Address;
        /// <summary>
        /// Set true by each good answer, and false by a failed read or by a 1 s timeout in Read or
        /// BlockingWrite.
        /// </summary>
        public bool Quality;
        /// <summary>
        /// InputChanged fires on the first assignment (and the first after a Read), even if the value
        /// equals the earlier one, and afterwards only on a change. Write sets m_value directly, so it
        /// raises no InputChanged.
        /// </summary>
        public ushort Value
        {
            get { return m_value; }
            set
            {
                if (m_value != value || m_firstWritten == false)
                {
                    m_firstWritten = true;
                    m_value = value;
                    InputChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Interprets the word by tag type. A bool tag takes the bit from its address, so bit 3 of
        /// 0x000A is set and gives true. An int tag reads it as signed, so 0xFFFF is −1, and a word
        /// tag gets it unchanged. Returns null for a null tag, an unparsable address, a bit outside
        /// 0–15 or any other type.
        /// </summary>
        public object GetValue(Tag tag)
        {
            if (tag == null)
                return null;
            if (tag is BoolTag b)
            {
                UInt16 byteAddr;
                int bitNum;
                if (((MotoTagHelper)Server.TagHelper).ParseTagAddress(b.Address, out byteAddr, out bitNum))
                {
                    if (bitNum >= 0 && bitNum <= 15)
                    {
                        UInt16 mask = (UInt16)(1 << bitNum);
                        if ((m_value & mask) > 0)
                            return true;
                        else
                            return false;
                    }
                }
            }
            else if(tag is IntTag i)
                return (Int16)m_value;
            else if (tag is WordTag w)
                return m_value;
            return null;
        }
        /// <summary>
        /// Set by CreateOrUpdateItem; BlockingWrite acts only on Output items.
        /// </summary>
        public TagDirection Direction = TagDirection.Input;
        /// <summary>
        /// Set by Write or Read just before queuing; the worker reads it when it dequeues the item.
        /// </summary>
        public CogMotoServer.Actions Action;
        #endregion Properties
        private CogMotoServer Server;

        public CogMotoIOItem(CogMotoServer server)
        {
            Server = server;
        }

        #region Methods
        /// <summary>
        /// A bool tag changes only its own bit, so the other bits sent are whatever was last read
        /// or written: with 0x00F0, setting bit 2 gives 0x00F4. Int values are stored as their
        /// 16-bit pattern, so −1 becomes 0xFFFF. Other tag types, or a bool bit outside 0–15, queue
        /// nothing.
        /// </summary>
        public void Write(Tag tag)
        {
            if (tag is BoolTag b)
            {
                UInt16 byteAddr;
                int bitNum;
                if (!((MotoTagHelper)Server.TagHelper).ParseTagAddress(b.Address, out byteAddr, out bitNum))
                    return;
                if (bitNum < 0 || bitNum > 15)
                    return;

                UInt16 mask = (UInt16)(1 << bitNum);
                UInt16 val = (UInt16)((b.Value ? 1 : 0) << bitNum);
                m_value = (UInt16)((m_value & ~mask) | val);
            }
            else if (tag is WordTag w)
            {
                m_value = w.Value;
            }
            else if (tag is IntTag i)
            {
                m_value = (UInt16)i.Value;
            }
            else
                return;
            // Cleared before queuing, so only this write's answer can set it true and raise
            // WrittenToPLC.
            Written = false;
            Action = CogMotoServer.Actions.WriteValue;
            Server.Enqueue(this);
        }

        bool m_written = false;
        /// <summary>
        /// Only setting it true raises WrittenToPLC; setting it false is silent.
        /// </summary>
        public bool Written
        {
            get { return m_written; }
            set
            {
                m_written = value;
                if (value && WrittenToPLC != null) WrittenToPLC(this, new EventArgs());
            }
        }

        /// <summary>
        /// Waits up to 1 s for the worker to confirm the write through WrittenToPLC and sets
        /// Quality false on timeout. The request stays queued and may still be sent. Does nothing
        /// unless the item is an output.
        /// </summary>
        public void BlockingWrite(Tag tag)
        {
            if (Direction != TagDirection.Output)
                return;

            ManualResetEvent mre = new ManualResetEvent(false);
            mre.Reset();

            WrittenToPLC += (object s, EventArgs e) => { mre.Set(); };
            Write(tag);
            if (!mre.WaitOne(1000)) Quality = false;
        }

        /// <summary>
        /// The handler is attached before queuing, and the next value read counts as a change, so a
        /// poll that read the item before the handler was attached leaves no unanswered wait. If no
        /// InputChanged arrives within 1 s, Quality is set false.
        /// </summary>
        public void Read()
        {
            ManualResetEvent mre = new ManualResetEvent(false);
            mre.Reset();

            InputChanged += (object s, EventArgs e) => { mre.Set(); };
            m_firstWritten = false;
            Action = CogMotoServer.Actions.ReadValue;
            Server.Enqueue(this);
            if (!mre.WaitOne(1000)) Quality = false;
        }
        #endregion Methods
    }
}

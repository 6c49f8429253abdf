/*
 * Defines the abstract base for PLC tags: the name, address and function that are serialized to
 * XML or JSON, the binding to a driver item (PLCTag) and client (PLC), and the logic that moves
 * values between them. Subclasses supply the typed value through GetValue, SetValue and the
 * abstract properties. SafeWrite pushes an output tag's value to whatever item type PLCTag holds,
 * and PLCTag_DataChanged pulls values back when the item reports a change; both update the
 * client's connected state. Asynchronous status and heartbeat writes are serialized per tag
 * through a static table of ManualResetEvents that OnStatusWriteComplete signals.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using AutomatedSolutions.Win.Comm;
using log4net;
using Newtonsoft.Json;
using TwinCAT.Ads;


namespace Cognex.PLCDirect
{
    /// <summary>
    /// XmlSerializer can write and read these subclasses through a Tag-typed member only because
    /// they are listed here, so a new concrete tag class needs its own entry.
    /// </summary>
    [XmlInclude(typeof(BoolTag))]
    [XmlInclude(typeof(ByteTag))]
    [XmlInclude(typeof(SIntTag))]
    [XmlInclude(typeof(USIntTag))]
    [XmlInclude(typeof(IntTag))]
    [XmlInclude(typeof(UIntTag))]
    [XmlInclude(typeof(DIntTag))]
    [XmlInclude(typeof(UDIntTag))]
    [XmlInclude(typeof(LIntTag))]
    [XmlInclude(typeof(ULIntTag))]
    [XmlInclude(typeof(WordTag))]
    [XmlInclude(typeof(DWordTag))]
    [XmlInclude(typeof(LWordTag))]
    [XmlInclude(typeof(RealTag))]
    [XmlInclude(typeof(LRealTag))]
    [XmlInclude(typeof(DateTag))]
    [XmlInclude(typeof(TimeTag))]
    [XmlInclude(typeof(CharTag))]
    [XmlInclude(typeof(StringTag))]
    [XmlInclude(typeof(WStringTag))]
    [XmlInclude(typeof(CharArrayTag))]
    [XmlInclude(typeof(ByteArrayTag))]
    [XmlInclude(typeof(WordArrayTag))]
    [XmlInclude(typeof(IntArrayTag))]
    [XmlInclude(typeof(RealArrayTag))]
    [XmlInclude(typeof(LRealArrayTag))]
    [XmlType("Tag")]
    public abstract class Tag: IBackwardCompatibilitySerializer
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [XmlAttribute]
        public string Name { get; set; } = String.Empty;

        [XmlAttribute]
        public string Address { get; set; } = String.Empty;

        /// <summary>
        /// Not serialized and defaults to Input, so a loaded tag writes nothing through SafeWrite
        /// until its owner sets it to Output.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public TagDirection Direction { get; set; } = TagDirection.Input;

        /// <summary>
        /// Translation for obsolete function names. An obsolete name missing from this table is
        /// ignored by the StoredFunction setter, which leaves the current function in place.
        /// </summary>
        protected static Dictionary<ObsoleteTagFunction, TagFunction> m_convertOld2New = new Dictionary<ObsoleteTagFunction, TagFunction>
        {
            { ObsoleteTagFunction.SettingsFileName, TagFunction.JobNumber },
            { ObsoleteTagFunction.SettingsFileEcho, TagFunction.JobNumberEcho },
            { ObsoleteTagFunction.ImageFileName, TagFunction.PartSerialNumber },
        };

        /// <summary>
        /// Backing field shared by Function and StoredFunction. It stays Custom unless a stored
        /// value parses.
        /// </summary>
        protected TagFunction m_function = TagFunction.Custom;

        [XmlIgnore]
        [DisplayName("Data Type")]
        public abstract string DataTypeName { get; set; }

        /// <summary>
        /// Elements can also be set from a child element; see OnUnknownElementFound.
        /// </summary>
        [XmlAttribute]
        public abstract int Elements { get; set; }

        [XmlIgnore]
        [DisplayName("Value")]
        public abstract object DisplayValue { get; }

        /// <summary>
        /// Gets or sets the function of this tag.
        /// </summary>
        /// <seealso cref="TagFunction" />
        [XmlAttribute(AttributeName = "Function")]
        [Browsable(false)]
        [JsonProperty(PropertyName = "Function")]
        public string StoredFunction
        {
            get { return m_function.ToString(); }

            // The obsolete enum is tried first, so a name it defines is only ever mapped through
            // m_convertOld2New and never parsed as a TagFunction. A value that neither enum parses
            // leaves m_function unchanged. Example: "SettingsFileName" becomes
            // TagFunction.JobNumber.
            set
            {
                if (Enum.TryParse(value, out ObsoleteTagFunction obsoleteFunction))
                {
                    if (m_convertOld2New.ContainsKey(obsoleteFunction))
                        m_function = m_convertOld2New[obsoleteFunction];
                }
                else
                {
                    if (Enum.TryParse(value, out TagFunction tagFunction))
                    {
                        m_function = tagFunction;
                    }
                }
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public TagFunction Function
        {
            get { return m_function; }

            set { m_function = value; }
        }

        /// <summary>
        /// <para>Association with PLC data block element trigger.</para>
        /// <para>The data object itself is framework specific, so cast to something useful, depending on implementation.</para>
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public object PLCTag { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public abstract Type DataType { get; }

        [XmlIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public IPLCClient PLC
        {
            get { return _PLC; }
            set { _PLC = value; }
        }

        /// <summary>
        /// SafeWrite, the asynchronous write callback and CopyFrom read this field directly.
        /// </summary>
        protected IPLCClient _PLC;

        private static Dictionary<string, Type> m_allTagTypes = null;

        public event EventHandler ValueChanged;

        /// <summary>
        /// Scans the executing assembly once for concrete Tag subclasses and caches the result in
        /// the static field for every later call. Each key is the class name with its last three
        /// characters cut, so BoolTag gives "Bool", matching the keys FilterAllowedTagTypes builds.
        /// </summary>
        public static Dictionary<string, Type> GetAllTagTypes()
        {
            if (m_allTagTypes == null)
            {
                m_allTagTypes = new Dictionary<string, Type>();
                foreach (Type t in Assembly.GetExecutingAssembly().GetTypes().Where(x=>x.IsSubclassOf(typeof(Tag))))
                {
                    if(!t.IsAbstract)
                        m_allTagTypes.Add(t.Name.Substring(0, t.Name.Length - "Tag".Length), t);
                }
            }

            return m_allTagTypes;
        }

        /// <summary>
        /// Copies identity and binding only: function, name, address, item, direction and client.
        /// The value, Elements and ValueWritten are not copied.
        /// </summary>
        public void CopyFrom(Tag t)
        {
            Function = t.Function;
            Name = t.Name;
            Address = t.Address;
            PLCTag = t.PLCTag;
            Direction = t.Direction;
            _PLC = t._PLC;
        }

        public abstract bool MatchesList(params object[] values);

        public abstract void ClearValue(string defaultString, int defaultInt);

        public abstract string GetValueString();

        public abstract object GetValue();

        /// <summary>
        /// Set the tag value
        /// </summary>
        /// <param name="value">tag value to set</param>
        /// <param name="bit">bit number to set if tag is BOOL tag</param>
        /// <returns></returns>
        public abstract bool SetValue(object value, int bit=-1);

        /// <summary>
        /// A plain flag that SafeWrite neither reads nor sets.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        [Browsable(false)]
        public bool ValueWritten
        {
            get { return m_valueWritten; }
            set
            {
                m_valueWritten = value;
            }
        }

        protected bool m_valueWritten = false;

        /// <summary>
        /// Static and keyed by tag instance, so all tags share one table while each tag has its own
        /// event. An entry is created on the tag's first asynchronous write, and an unsignaled
        /// event means a BeginWrite is still outstanding.
        /// </summary>
        protected static ConcurrentDictionary<Tag, ManualResetEvent> AsyncWritesDone = new ConcurrentDictionary<Tag, ManualResetEvent>();

        /// <summary>
        /// Completion callback for the BeginWrite in SafeWrite; ar.AsyncState is the tag passed
        /// there. EndWrite rethrows a failed write, which is logged and, if the server has
        /// DisconnectOnWriteFailure set, marks the link down. Once the tag is known, the finally
        /// block signals its event in every case, so a later write waiting in SafeWrite is released
        /// even after a failure.
        /// </summary>
        protected void OnStatusWriteComplete(IAsyncResult ar)
        {
            Tag tag = null;
            try
            {
                tag = (Tag)ar.AsyncState;
                ((Item)tag.PLCTag).EndWrite(ar);

                // Logged with 0 ms, because SafeWrite already logged the start and its time as
                // AsyncStart.
                _PLC.Server?.LogTagWrite(tag, 0, PLCServer.TagWriteState.AsyncEnd);
            }
            catch (Exception ex)
            {
                Log.Warn("Exception writing asynchronous tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                ASPLCServer server = _PLC?.Server as ASPLCServer;
                if (server != null && server.DisconnectOnWriteFailure)
                    _PLC.SetConnected(false, PLCDisconnectReason.TagWriteFailure);
            }
            finally
            {
                if(tag != null)
                {
                    if (AsyncWritesDone.ContainsKey(tag))
                        AsyncWritesDone[tag].Set();
                }
            }
        }

        /// <summary>
        /// Returns false at once, without raising ValueChanged, when the tag has no item or client
        /// or the client is disconnected. An Input tag writes nothing but still raises ValueChanged
        /// and returns true. For an Output tag, the value is read once through GetValue and
        /// dispatched by the item's runtime type. The result is false only when a write path set
        /// writeFailed.
        /// </summary>
        protected bool SafeWrite()
        {
            bool writeFailed = false;
            if (PLCTag == null || _PLC == null || !_PLC.Connected)
                    return false;

            if (Direction == TagDirection.Output)
            {
                object value = GetValue();

                Stopwatch sw = Stopwatch.StartNew();
                bool doneAsync = false;

                try
                {
                    Item ds =  PLCTag as Item;
                    if (ds != null)
                    {
                        bool writeAsync = false;
                        // Only Status and Heartbeat tags go asynchronous, and only when the server
                        // is an ASPLCServer with AsyncStatusWrites on; every other write uses the
                        // blocking path.
                        if (Function == TagFunction.Status || Function == TagFunction.Heartbeat)
                        {
                            //  set the flag to write asynchronously if this is a heartbeat or status item
                            ASPLCServer server = PLC.Server as ASPLCServer;
                            if (server != null && server.AsyncStatusWrites)
                                writeAsync = true;

                        }

                        if(writeAsync)
                        {
                            ManualResetEvent w; 
                            // The first asynchronous write of a tag creates its event, and each
                            // later one blocks until the previous write's callback has signaled
                            // it.
                            if (!AsyncWritesDone.ContainsKey(this))
                            {
                                //set up "done" event
                                w = new ManualResetEvent(false);
                                AsyncWritesDone.TryAdd(this, w);
                            }
                            else
                            {
                                //this write waits until the previous write was done
                                w = AsyncWritesDone[this];
                                // WaitOne(0) only tests the state, so the Debug message appears
                                // only when the following WaitOne will actually block.
                                if(!w.WaitOne(0))
                                    Log.Debug("Waiting for previous async tag write [" + Name + ":" + Address + "] to complete...");
                                w.WaitOne();
                            }

                            // Set before BeginWrite, so the write is logged as AsyncStart even if
                            // BeginWrite throws.
                            doneAsync = true;

                            AsyncCallback callback = new AsyncCallback(OnStatusWriteComplete);
                            // Reset must come before BeginWrite. The callback could run on another
                            // thread and finish first, and a reset after it would leave the event
                            // unsignaled, blocking the next write indefinitely.
                            w.Reset();
                            try
                            {
                                ds.BeginWrite(value, callback, this);
                            }
                            catch
                            {
                                // No callback will come, so the next write must not wait for one.
                                w.Set();
                                throw;
                            }
                        }
                        else
                        {
                            // The item holds the whole 16-bit register, so a Modbus bool tag is
                            // written by reading the register, changing one bit and writing it
                            // back. Failures here, a bad read or an unparsed address included, fail
                            // the write; exceptions are logged at Debug, and none disconnects.
                            MBTagHelper helper = PLC.TagHelper as MBTagHelper;
                            if (helper != null && this is BoolTag)
                            {
                                BoolTag b = (BoolTag)this;

                                try
                                {
                                    if (helper.ParseTagAddress(Address, out char type, out int file, out int register, out int bit, out int registerBase, out int bitBase))
                                    {
                                        ds.Read();
                                        // Only a read with Quality.OK is modified and written
                                        // back. Any other quality fails the write without writing.
                                        if (ds.Quality == Quality.OK)
                                        {
                                            //we have to read-modify the targeted holding register indicated by the tag
                                            short plcValues = (short)((object[])ds.Values)[0];

                                            //targeted holding register bit position ex. bit# = 1, hrValue= 0b0000 0000 0000 0010
                                            short bitToModify = (short)(1 << (bit - bitBase));

                                            //create bit mask by inverting hrValue
                                            short bitmask = (short)(plcValues & ~bitToModify);

                                            //use bitwise OR to apply to original data values
                                            if (b.Value == true)
                                                bitmask = (short)(bitmask | bitToModify);

                                            // Trace for "40010.3" (bitBase 1) with the register
                                            // holding 0x0005: bitToModify = 1 << 2 = 0x0004 and
                                            // bitmask = 0x0005 & ~0x0004 = 0x0001. A true value
                                            // ORs the bit back in and writes 0x0005, while false
                                            // writes 0x0001. The other fifteen bits go back
                                            // unchanged.
                                            ds.Write(bitmask);
                                        }
                                        else
                                            writeFailed = true;
                                    }
                                    else
                                        writeFailed = true;
                                }
                                catch (Exception ex)
                                {
                                    Log.Debug("Exception setting bit for Modbus tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                                    writeFailed = true;
                                }
                            }
                            else
                            {
                                MBTagHelper mbHelper = PLC.TagHelper as MBTagHelper;
                                if (mbHelper != null && this is CharArrayTag)
                                {
                                    CharArrayTag chars = (CharArrayTag)this;
                                    // Modbus char arrays are written as the string
                                    // StringFromCharArray builds from Value, not as the raw
                                    // GetValue result.
                                    value = mbHelper.StringFromCharArray(chars.Value);
                                    ds.Write(value);
                                }
                                else
                                    ds.Write(value);
                            }
                        }
                    }
                    else
                    {
                        //implements CogMotoIO
                        CogMotoIOItem cogMotoIOItem = PLCTag as CogMotoIOItem;
                        // The CogMotoIO, ADS and SLMP items are each handed the whole tag and take
                        // what they need from it.
                        if(cogMotoIOItem != null)
                        {
                            cogMotoIOItem.Write(this);
                        }
                        else
                        {
                            //implements Beckhoff.Ads
                            BeckhoffIOItem adsItem = PLCTag as BeckhoffIOItem;
                            if (adsItem != null)
                            {
                                adsItem.Write(this);
                            }
                            else
                            {
                                //implements SLMPClient
                                SLMPIOItem slmpItem = PLCTag as SLMPIOItem;
                                if (slmpItem != null)
                                {
                                    slmpItem.Write(this);
                                }
                            }
                        }
                    }
                    // Reaching here marks the link connected, unless the Modbus bit write failed;
                    // for an asynchronous write this happens once BeginWrite returns, before the
                    // write completes.
                    if (!writeFailed)
                        _PLC.SetConnected(true, PLCDisconnectReason.Unknown);
                }
                catch (ItemException ex)
                {
                    // Only ItemException honors DisconnectOnWriteFailure. Every other exception
                    // caught below marks the link down unconditionally.
                    Log.Warn("Exception writing tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                    ASPLCServer server = _PLC?.Server as ASPLCServer;
                    if (server != null && server.DisconnectOnWriteFailure)
                        _PLC.SetConnected(false, PLCDisconnectReason.TagWriteFailure);
                    writeFailed = true;
                }
                catch (AdsErrorException ex)
                {
                    // A client-side ADS timeout is reported as ConnectionLost, and any other ADS
                    // error as TagWriteFailure.
                    if (ex.ErrorCode == AdsErrorCode.ClientSyncTimeOut)
                    {
                        Log.Warn("Timeout writing Beckhoff tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]");
                        _PLC.SetConnected(false, PLCDisconnectReason.ConnectionLost);
                        writeFailed = true;
                    }
                    else
                    {
                        Log.Warn("Exception writing Beckhoff tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                        _PLC.SetConnected(false, PLCDisconnectReason.TagWriteFailure);
                        writeFailed = true;
                    }
                }
                catch(InvalidOperationException ex)
                {
                    Log.Warn("Exception writing tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                    _PLC.SetConnected(false, PLCDisconnectReason.TagWriteFailure);
                    writeFailed = true;
                }
                catch(System.Net.Sockets.SocketException ex)
                {
                    Log.Warn("Exception writing tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                    _PLC.SetConnected(false, PLCDisconnectReason.TagWriteFailure);
                    writeFailed = true;
                }
                catch(Exception ex)
                {
                    Log.Warn("Exception writing tag [" + Name + ":" + Address + "] to PLC [" + PLC?.ServerName + "]: " + ex.Message, ex);
                    _PLC.SetConnected(false, PLCDisconnectReason.TagWriteFailure);
                    writeFailed = true;
                }

                // For an asynchronous write, the elapsed time covers waiting for the previous
                // write and starting this one, not its completion.
                sw.Stop();
                PLC.Server?.LogTagWrite(this, sw.ElapsedMilliseconds, doneAsync ? PLCServer.TagWriteState.AsyncStart : PLCServer.TagWriteState.Normal);
            }

            // Raised after every attempted write, failed ones included, and for Input tags.
            ValueChanged?.Invoke(this, EventArgs.Empty);

            return !writeFailed;
        }

        /// <summary>
        /// Handler for the item's data-change event. It copies the item's current values into the
        /// tag through SetValue with no bit, and takes an Item's values only when its quality is
        /// OK. It then logs the change and marks the client connected, even when the quality check
        /// skipped the copy. Exceptions are swallowed, so none reaches the code that raised the
        /// event.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void PLCTag_DataChanged(object sender, EventArgs evArgs)
        {
            try
            {
                Item item = PLCTag as Item;
                if (item != null)
                {
                    if (item.Quality == Quality.OK)
                        SetValue((object[])item.Values, -1);
                }
                else
                {
                    CogMotoIOItem motoItem = PLCTag as CogMotoIOItem;
                    if (motoItem != null)
                    {
                        SetValue(motoItem.GetValue(this), -1);
                    }
                    else
                    {
                        BeckhoffIOItem beckhoffItem = PLCTag as BeckhoffIOItem;
                        if (beckhoffItem != null)
                        {
                            SetValue(beckhoffItem.GetValue(this), -1);
                        }
                        else
                        {
                            SLMPIOItem slmpItem = PLCTag as SLMPIOItem;
                            if (slmpItem != null)
                            {
                                SetValue(slmpItem.GetValue(this), -1);
                            }
                        }
                    }
                }
                _PLC?.Server?.LogTagChange(this);
                PLC.SetConnected(true, PLCDisconnectReason.Unknown);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Given an unrecognized element's name and node, an "Elements" element in any letter case
        /// sets Elements from its integer text. Any other element, or text that is not an integer,
        /// is ignored.
        /// </summary>
        public void OnUnknownElementFound(string unknownName, System.Xml.XmlElement element)
        {
            if (unknownName.ToUpper() == "ELEMENTS")
            {
                if (Int32.TryParse(element.InnerText, out int elements))
                    Elements = elements;
            }
        }
    }
}

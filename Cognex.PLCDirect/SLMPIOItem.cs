/*
 * Binds one Tag to a notification handle on an SLMPPLCServer and keeps the tag's last decoded
 * value. AttachToVariable asks the server for the symbol's offset and size, registers a
 * notification whose handle becomes IndexGroup, and then calls Read. Read asks the server to fetch
 * data, and the server passes it back to ReadValueFromBinaryReader, which decodes it by tag type,
 * stores it and raises InputChanged. Write caches the tag's value and sends it through the server.
 * DetachFromVariable or Dispose releases the handle.
 */
using Cognex.VS.GC.FactoryFloorProtocol;
using log4net;
using System;

namespace Cognex.PLCDirect
{
    public class SLMPIOItem : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger("SLMPPLCTag");

        private SLMPPLCServer _server;

        private bool _initialized = false;

        /// <summary>
        /// Handle returned by AddVariableNotification, null while not attached; ReadValue uses it
        /// as the read key.
        /// </summary>
        public int? IndexGroup { get; private set; }
        public uint? IndexOffset { get; private set; }

        public int SizeInBytes { get; private set; }

        public Tag EiTag { get; private set; } = null;

        public bool Quality { get; set; }

        public TagDirection Direction = TagDirection.Input;

        public event EventHandler InputChanged;

        private object _value;

        public SLMPIOItem(SLMPPLCServer server, Tag eiTag)
        {
            _server = server;

            if (eiTag != null) EiTag = eiTag;
        }

        public bool AttachToVariable()
        {
            if (!_server.Connected) return false;

            // Re-attaching drops the old handle first, so a second registration does not leave the
            // first one behind.
            if (_initialized)
            {
                DetachFromVariable();
                _initialized = false;
            }

            var subscription = _server.GetVariableInfo(EiTag);
            if (subscription == null) return false;

            // Offset and size are stored before the zero-size check, so a zero-size symbol still
            // overwrites the previous values.
            this.IndexOffset = (uint)subscription.Offset;
            this.SizeInBytes = subscription.Size;

            if (this.SizeInBytes == 0) return false;

            // Registration can fail and leave IndexGroup null; ReadValue treats a missing
            // IndexGroup as a cue to call this method again.
            IndexGroup = _server.AddVariableNotification(EiTag.Address, EiTag, this);

            _initialized = true;
            // The initial Read sets Quality; its outcome does not change the true returned below.
            Read();

            return true;
        }

        public void DetachFromVariable()
        {
            if (!_initialized) return;

            // Exceptions are swallowed, and IndexGroup and _initialized are cleared only when the
            // server call returns normally.
            try
            {
                _server.DetachVariableNotification(this, IndexGroup);
                IndexGroup = null;
                _initialized = false;
            }
            catch {  }
        }

        public void Read()
        {
            if(!_server.Connected)
            {
                Quality = false;
                return;
            }

            try
            {
                // True only when the server read a value and it decoded for this tag's type.
                Quality = _server.ReadValue(EiTag);
            }
            catch (Exception)
            {
                Quality = false;
            }
        }


        /// <summary>
        /// The tag argument is ignored; the value cached by the last decode or Write is returned.
        /// </summary>
        internal object GetValue(Tag tag) => _value ;

        internal void SetValue(object val) => _value = val;

        /// <summary>
        /// Tag types are matched in the order below. Decoded types store the value and raise
        /// InputChanged. The listed undecoded types, and Date or Time tags, still raise the event
        /// and return true, keeping the old value. Any other type returns false without raising it.
        /// </summary>
        internal bool ReadValueFromBinaryReader(IPLCSymbol readData)
        {
            try
            {
                if(EiTag is BoolTag)
                {
                    _value = readData.ReadBoolean();
                }
                else if(EiTag is ByteTag)
                {
                    _value = readData.ReadByte();
                }
                else if(EiTag is SIntTag)
                {
                    // The raw byte is reinterpreted as signed, so 0xFF becomes -1 and 0x7F stays
                    // 127.
                    _value = (sbyte)readData.ReadByte();
                }
                else if(EiTag is WordTag)
                {
                    _value = readData.ReadUInt16();
                }
                else if(EiTag is DWordTag)
                {
                    _value = readData.ReadUInt32();
                }
                else if(EiTag is IntTag)
                {
                    _value = readData.ReadInt16();
                }
                else if(EiTag is DIntTag)
                {
                    _value = readData.ReadInt32();
                }
                else if(EiTag is RealTag || 
                        EiTag is LRealTag ||
                        EiTag is ByteArrayTag ||
                        EiTag is IntArrayTag ||
                        EiTag is WordArrayTag ||
                        EiTag is RealArrayTag ||
                        EiTag is LRealArrayTag ||
                        EiTag is WStringTag ||
                        EiTag is StringTag)
                {
                    // These types are not decoded; the stored value is left unchanged.
                }
                else if(EiTag is CharArrayTag)
                {
                    _value = readData.ReadAnsiString();
                }
                else if(!(EiTag is DateTag || EiTag is TimeTag))
                {
                    return false;
                }

                InputChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                // Decode errors are logged and reported as false, which SLMP_Notification stores
                // in Quality.
                Log.Error($"Error reading tag [{EiTag?.Name ?? "Unknown"}]: {ex.Message}", ex);
                return false;
            }
        }

        internal void Write(Tag tag)
        {
            // The value is cached before sending, so it stays cached even when WriteValue throws
            // because the reader is disconnected.
            _value = tag.GetValue();
            _server.WriteValue(tag, _value);
        }

        private bool disposedValue;

        /// <summary>
        /// Runs once; only the disposing path does work, and it detaches only when a handle is
        /// held.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.IndexGroup.HasValue)
                    {
                        DetachFromVariable();
                    }
                }

                disposedValue = true;
            }
        }


        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
        }
    }
}

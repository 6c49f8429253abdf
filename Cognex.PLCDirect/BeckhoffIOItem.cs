/*
 * Binds one tag to a PLC variable over ADS and holds its latest decoded value. AttachToVariable
 * looks up the symbol through the server, sizes a stream and reader to it, registers a change
 * notification that fills that stream, then does a first Read. The server's notification handler
 * later decodes through this item's own reader. Read instead asks the server for a one-off read
 * that decodes through a separate reader. Both paths store into the same cached value and raise
 * InputChanged.
 */
using System;
using System.IO;
using TwinCAT.Ads;
using System.Linq;

namespace Cognex.PLCDirect
{
    public class BeckhoffIOItem : IDisposable
    {

        private static readonly log4net.ILog Log
           = log4net.LogManager.GetLogger("BeckhoffPLCTag");

        #region Private Members

        /// <summary>
        /// Buffer that the change notification writes into, sized to the symbol and recreated on
        /// every attach.
        /// </summary>
        private AdsStream _stream;
        /// <summary>
        /// Notification handle; null when nothing is registered or registration returned no handle.
        /// </summary>
        private uint? _deviceHandle;
        private BeckhoffPLCServer _server;
        /// <summary>
        /// Set once attach reaches the notification step, even if no handle came back; it gates
        /// DetachFromVariable.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Last decoded or written value, shared by the decode path, Write, GetValue and SetValue.
        /// </summary>
        private object _value;

        #endregion

        public event EventHandler InputChanged;


        public AdsBinaryReader BinaryReader { get; private set; }
        public uint? IndexGroup { get; private set; }
        public uint? IndexOffset { get; private set; }
        public int SizeInBytes { get; private set; }
        public Tag EiTag { get; private set; }
        /// <summary>
        /// True when the last read or notification decoded a value; false when disconnected or
        /// decoding failed.
        /// </summary>
        public bool Quality { get; set; }

        public TagDirection Direction = TagDirection.Input;

        public BeckhoffIOItem(BeckhoffPLCServer server, Tag eiTag)
        {
            _server = server;
            if (eiTag != null)
                EiTag = eiTag;
        }

        /// <summary>
        /// Returns TemporaryFailure when the server is not connected or the symbol lookup is
        /// temporarily failing. Returns PermanentFailure when the symbol is missing or has zero
        /// size. The server's reconnection loop retries only on TemporaryFailure.
        /// </summary>
        public BeckhoffPLCServer.ResultType AttachToVariable()
        {
            if (!_server.Connected)
                return BeckhoffPLCServer.ResultType.TemporaryFailure;

            // Drop the old notification first so no handle stays registered against a stream that
            // is about to be disposed.
            if (_initialized)
            {
                DetachFromVariable();
                _initialized = false;
            }

            // The old reader and stream are discarded because the new ones must match the current
            // symbol size.
            if (BinaryReader != null)
            {
                BinaryReader.Dispose();
                BinaryReader = null;
            }

            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }

            var result = _server.GetVariableInfo(EiTag.Address, out var symbol);
            if (result != BeckhoffPLCServer.ResultType.Success)
                return result;

            IndexGroup = (uint)symbol.IndexGroup;
            IndexOffset = (uint)symbol.IndexOffset;
            SizeInBytes = symbol.Size;

            // A zero-size symbol would give an empty stream with nothing to decode.
            if (SizeInBytes == 0)
            {
                Log.Error($"Symbol info is 0 bytes for address [{EiTag.Address}]");
                return BeckhoffPLCServer.ResultType.PermanentFailure;
            }

            _stream = new AdsStream(SizeInBytes);
            BinaryReader = new AdsBinaryReader(_stream);

            // The item is passed as notification user data, so the handler can route data back to
            // this item's BinaryReader.
            _deviceHandle = _server.AddVariableNotification(EiTag.Address, _stream, this);
            if (_deviceHandle.HasValue)
                Log.Debug($"Retrieved symbol info for address [{EiTag.Address}]");

            _initialized = true;
            // Fills the value right away instead of waiting for the first change notification.
            Read();

            return BeckhoffPLCServer.ResultType.Success;
        }

        public void DetachFromVariable()
        {
            if (!_initialized)
                return;

            try
            {
                _server.DetachVariableNotification(this, _deviceHandle);
                _deviceHandle = null;
                _initialized = false;
            }
            catch { }
        }

        public void Read()
        {
            if (!_server.Connected)
            {
                Quality = false;
                return;
            }
            try
            {
                // ReadValue decodes through a fresh reader, so this updates the cached value
                // without moving the notification reader's position.
                Quality = _server.ReadValue(EiTag);
            }
            catch (Exception)
            {
                Quality = false;
            }
        }

        internal object GetValue(Tag tag)
        {
            return _value;
        }

        internal void SetValue(object val)
        {
            _value = val;
        }

        /// <summary>
        /// Decodes one value, chosen by the tag's runtime type, from the reader's current position.
        /// For example, an IntArrayTag with Elements 3 reads three Int16 values, which is 6 bytes.
        /// String tags read the whole SizeInBytes. An unmatched type returns false and raises no
        /// event.
        /// </summary>
        internal bool ReadValueFromBinaryReader(AdsBinaryReader reader)
        {
            try
            {
                if (EiTag is BoolTag)               _value = reader.ReadBoolean();
                else if (EiTag is ByteTag)          _value = reader.ReadByte();
                else if (EiTag is WordTag)          _value = reader.ReadUInt16();
                else if (EiTag is DWordTag)         _value = reader.ReadUInt32();
                else if (EiTag is LWordTag)         _value = reader.ReadUInt64();
                else if (EiTag is SIntTag)          _value = reader.ReadSByte();
                else if (EiTag is USIntTag)         _value = reader.ReadByte();
                else if (EiTag is IntTag)           _value = reader.ReadInt16();
                else if (EiTag is UIntTag)          _value = reader.ReadUInt16();
                else if (EiTag is DIntTag)          _value = reader.ReadInt32();
                else if (EiTag is UDIntTag)         _value = reader.ReadUInt32();
                else if (EiTag is LIntTag)          _value = reader.ReadInt64();
                else if (EiTag is ULIntTag)         _value = reader.ReadUInt64();
                else if (EiTag is RealTag)          _value = reader.ReadSingle();
                else if (EiTag is LRealTag)         _value = reader.ReadDouble();
                else if (EiTag is ByteArrayTag)     _value = reader.ReadBytes((EiTag as ByteArrayTag).Elements);
                else if (EiTag is IntArrayTag)      _value = Enumerable.Range(0, (EiTag as IntArrayTag).Elements).Select(i => reader.ReadInt16()).ToArray();
                else if (EiTag is WordArrayTag)     _value = Enumerable.Range(0, (EiTag as WordArrayTag).Elements).Select(i => reader.ReadUInt16()).ToArray();
                else if (EiTag is RealArrayTag)     _value = Enumerable.Range(0, (EiTag as RealArrayTag).Elements).Select(i => reader.ReadSingle()).ToArray();
                else if (EiTag is LRealArrayTag)    _value = Enumerable.Range(0, (EiTag as LRealArrayTag).Elements).Select(i => reader.ReadDouble()).ToArray();
                else if (EiTag is WStringTag)       _value = reader.ReadPlcUnicodeString(SizeInBytes);
                else if (EiTag is StringTag)        _value = reader.ReadPlcAnsiString(SizeInBytes);
                else if (EiTag is DateTag)          _value = reader.ReadPlcDATE();
                else if (EiTag is TimeTag)          _value = reader.ReadPlcTIME();
                else
                    return false;
                // Raised on every successful decode, whether or not the value differs, from both
                // the notification path and the Read path.
                InputChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"Error reading tag [{EiTag?.Name??"Unknown"}]: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// The cache is updated before sending. WriteValue throws InvalidOperationException when
        /// not connected, and that exception reaches the caller with the new value already cached.
        /// </summary>
        internal void Write(Tag tag)
        {
            _value = tag.GetValue();
            _server.WriteValue(tag, _value);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Only detaches when a handle exists; disposedValue makes any later call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_deviceHandle != null)
                    {
                        DetachFromVariable();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }

}

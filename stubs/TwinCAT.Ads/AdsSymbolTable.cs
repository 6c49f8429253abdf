// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TwinCAT.Ads
{
    /// <summary>
    /// The symbols of the in-process PLC that every TcAdsClient talks to, whatever AMS Net ID and
    /// port it connects to. There is no real PLC, so a test declares the symbols first, e.g.
    /// <c>AdsSymbolTable.Declare("MAIN.nCounter", "INT", 2, 0x4020, 0)</c>. Names ignore case like
    /// PLC identifiers. A symbol starts as zeros and is read and written through a TcAdsClient.
    /// </summary>
    public static class AdsSymbolTable
    {
        internal static readonly object SyncRoot = new object();
        private static readonly Dictionary<string, Symbol> _symbols = new Dictionary<string, Symbol>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Declares a symbol, or replaces one of the same name (dropping its notifications). The
        /// type is the PLC type name; only a WSTRING type changes anything: strings written to it
        /// are UTF-16, to any other symbol ANSI.
        /// </summary>
        public static void Declare(string name, string type, int size, long indexGroup, long indexOffset)
        {
            lock (SyncRoot)
                _symbols[name] = new Symbol(name, type, size, indexGroup, indexOffset);
        }

        /// <summary>
        /// Removes every symbol.
        /// </summary>
        public static void Clear()
        {
            lock (SyncRoot)
                _symbols.Clear();
        }

        // Callers hold SyncRoot.
        internal static Symbol Find(string name)
        {
            return name != null && _symbols.TryGetValue(name, out var symbol) ? symbol : null;
        }

        internal static Symbol Find(long indexGroup, long indexOffset)
        {
            return _symbols.Values.FirstOrDefault(s => s.IndexGroup == indexGroup && s.IndexOffset == indexOffset);
        }
    }

    /// <summary>
    /// A declared symbol: its value (Size bytes) and the notifications registered on it.
    /// </summary>
    internal class Symbol : ITcAdsSymbol
    {
        public Symbol(string name, string type, int size, long indexGroup, long indexOffset)
        {
            Name = name;
            Type = type;
            Size = size;
            IndexGroup = indexGroup;
            IndexOffset = indexOffset;
            Data = new byte[size];
        }

        public string Name { get; }
        public string Type { get; }
        public int Size { get; }
        public long IndexGroup { get; }
        public long IndexOffset { get; }

        /// <summary>
        /// Replaced, never changed in place, so a copy taken under the lock stays valid.
        /// </summary>
        public byte[] Data { get; set; }

        public List<Notification> Notifications { get; } = new List<Notification>();

        /// <summary>
        /// The symbol's bytes for a value, as the reader decodes them: primitives and arrays of
        /// them little-endian, strings NUL-terminated (cut to fit), DATE and TIME as UDINT. The
        /// rest of the symbol is zeros.
        /// </summary>
        public byte[] Encode(object value)
        {
            byte[] bytes;
            switch (value)
            {
                case string text:
                    bool wide = Type != null && Type.StartsWith("WSTRING", StringComparison.OrdinalIgnoreCase);
                    bytes = (wide ? Encoding.Unicode : AdsBinaryReader.AnsiEncoding).GetBytes(text);
                    bytes = bytes.Take(Math.Max(0, Size - (wide ? 2 : 1))).ToArray();
                    break;
                case DateTime date:
                    bytes = BitConverter.GetBytes((uint)(date - AdsBinaryReader.DateOrigin).TotalSeconds);
                    break;
                case TimeSpan time:
                    bytes = BitConverter.GetBytes((uint)time.TotalMilliseconds);
                    break;
                case Array array when array.GetType().GetElementType().IsPrimitive:
                    bytes = PrimitiveBytes(array);
                    break;
                case object scalar when scalar.GetType().IsPrimitive:
                    var one = Array.CreateInstance(scalar.GetType(), 1);
                    one.SetValue(scalar, 0);
                    bytes = PrimitiveBytes(one);
                    break;
                default:
                    throw new ArgumentException($"Cannot write a {value?.GetType().Name ?? "null"} value to PLC symbol [{Name}]");
            }
            if (bytes.Length > Size)
                throw new AdsErrorException($"{bytes.Length} bytes do not fit PLC symbol [{Name}] of {Size} bytes", AdsErrorCode.DeviceInvalidSize);
            var data = new byte[Size];
            Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
            return data;
        }

        private static byte[] PrimitiveBytes(Array array)
        {
            var bytes = new byte[Buffer.ByteLength(array)];
            Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }

    /// <summary>
    /// A device notification: where a symbol's new value goes and whom to tell.
    /// </summary>
    internal class Notification
    {
        public Notification(TcAdsClient client, uint handle, Symbol symbol, AdsStream stream, int offset, int length, object userData)
        {
            Client = client;
            Handle = handle;
            Symbol = symbol;
            Stream = stream;
            Offset = offset;
            Length = length;
            UserData = userData;
        }

        public TcAdsClient Client { get; }
        public uint Handle { get; }
        public Symbol Symbol { get; }
        public AdsStream Stream { get; }
        public int Offset { get; }
        public int Length { get; }
        public object UserData { get; }
    }
}

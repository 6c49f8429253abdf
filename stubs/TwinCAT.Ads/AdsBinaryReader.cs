// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System;
using System.IO;
using System.Text;

namespace TwinCAT.Ads
{
    /// <summary>
    /// Reads PLC values (little-endian) from an AdsStream. Strings take their full byte length
    /// and end at the first NUL; DATE is seconds since 1970 and TIME milliseconds, both UDINT.
    /// </summary>
    public class AdsBinaryReader : BinaryReader
    {
        internal static readonly Encoding AnsiEncoding = Encoding.GetEncoding(1252);
        internal static readonly DateTime DateOrigin = new DateTime(1970, 1, 1);

        public AdsBinaryReader(AdsStream stream)
            : base(stream)
        {
        }

        public string ReadPlcAnsiString(int byteLength)
        {
            var bytes = ReadBytes(byteLength);
            int end = Array.IndexOf(bytes, (byte)0);
            return AnsiEncoding.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        public string ReadPlcUnicodeString(int byteLength)
        {
            var text = Encoding.Unicode.GetString(ReadBytes(byteLength));
            int end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        public DateTime ReadPlcDATE()
        {
            return DateOrigin.AddSeconds(ReadUInt32());
        }

        public TimeSpan ReadPlcTIME()
        {
            return TimeSpan.FromMilliseconds(ReadUInt32());
        }
    }
}

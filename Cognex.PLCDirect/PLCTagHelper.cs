using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cognex.PLCDirect
{
    public abstract class PLCTagHelper
    {
        public abstract string PLCAddressFromUserAddress(Tag tag);
        public abstract bool ValidateAddress(Tag tag, string newAddress, out string message);
        public abstract string PLCAddressFormatHint { get; }
        public abstract Dictionary<string, Type> FilterAllowedTagTypes(string model, Dictionary<string, Type> input = null);
        public char[] CharArrayFromString(string str, int Elements)
        {
            char[] c = new char[Elements];

            for (int i = Math.Min(str.Length, Elements), k = 0; k < i; k += 2)
            {
                if (k + 1 < str.Length)
                {
                    c[k] = str.ElementAt(k + 1);
                    // With an odd Elements the last pair has no room for its second char.
                    if (k + 1 < Elements)
                        c[k + 1] = str.ElementAt(k);
                }
                else if (k < str.Length && (k + 1) < Elements)
                {
                    // If there is an odd number of characters, just copy it over.
                    c[k + 1] = str.ElementAt(k);
                }
            }

            return c;
        }

        public string StringFromCharArray(char[] data)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i = i + 2)
            {
                if (i + 1 < data.Length)
                {
                    sb.Append(data[i + 1]);
                }
                sb.Append(data[i]);
            }

            return sb.ToString().TrimEnd('\0');
        }

        public abstract string ConvertAddressFormat(string address, int incomingVersion, int outgoingVersion);
    }
}

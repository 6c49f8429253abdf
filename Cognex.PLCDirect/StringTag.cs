/*
 * Holds a text tag value and translates it to and from per-PLC shapes. PLCType.SiemensS7 uses a
 * length-prefixed char array, and ABLogix, Beckhoff and Mitsubishi use the plain string. SetValue
 * takes a string directly, or an array whose layout depends on _PLC.PLCType, and GetValue produces
 * the matching outgoing form. Clearing sets the text to defaultString as given, including null.
 */
using System;
using System.Linq;

namespace Cognex.PLCDirect
{
    public class StringTag : GenericTag<string>
    {
        /// <summary>
        /// A null Value displays as two double quotes with nothing between them.
        /// </summary>
        public override object DisplayValue { get { return "\"" + Value + "\""; } }

        public override object GetValue()
        {
            // With no owning PLC or no text, the raw Value, possibly null, is returned.
            if (this._PLC == null || Value == null)
                return Value;

            switch (this._PLC.PLCType)
            {
                case PLCType.SiemensS7:
                    int nAllocation = ((S7TagHelper)this._PLC.TagHelper).NumberOfElementsFromTag(this);
                    // S7 layout: byte 0 holds the allocated length and byte 1 the used length,
                    // then the text, both truncated to the allocation; for allocation 10 and "AB"
                    // this gives [10,2,'A','B',0,...].
                    char[] rwcString = new char[nAllocation + 2];
                    rwcString[0] = (char)nAllocation;
                    rwcString[1] = (char)Math.Min(Value.Length, nAllocation);
                    Value.CopyTo(0, rwcString, 2, Math.Min(Value.Length, nAllocation));
                    return rwcString;

                case PLCType.ABLogix:
                case PLCType.Beckhoff:
                case PLCType.Mitsubishi:
                    return Value;

                // PLC types not listed above get null rather than the text.
                default:
                    return null;
            }
        }

        public override bool MatchesList(params object[] values)
        {
            foreach (object value in values)
            {
                try
                {
                    // The comparison is ordinal and case-sensitive, and non-string candidates
                    // never match. A null Value throws for each candidate, so the result is false.
                    if (Value.Equals(value))
                        return true;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            return false;
        }

        public override bool SetValue(object value, int bit = -1)
        {
            try
            {
                if (value is string strValue)
                {
                    this.Value = strValue;
                }
                else if (value.GetType().IsArray)
                {
                    // A null _PLC throws here, and the method returns false; a null argument
                    // already fails at the GetType call.
                    switch (this._PLC.PLCType)
                    {
                        case PLCType.SiemensS7:
                            char[] rwcString = Array.ConvertAll((object[])value, x => Convert.ToChar(x));
                            // Skips the two S7 length header bytes and keeps the used length
                            // given in the second, without the padding after it.
                            this.Value = new string(rwcString, 2, Math.Min(rwcString[1], rwcString.Length - 2));
                            break;
                        case PLCType.ABLogix:
                            string[] rstrValue = Array.ConvertAll((object[])value, x => Convert.ToString(x));
                            // Only the first element is kept, so object[]{"abc","x"} gives "abc".
                            this.Value = rstrValue[0];
                            break;
                        default:
                            return false;
                    }
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void ClearValue(string defaultString, int defaultInt)
        {
            // defaultInt is ignored.
            this.Value = defaultString;
        }
    }
}

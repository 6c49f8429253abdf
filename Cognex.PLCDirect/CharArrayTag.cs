/*
 * Stores a fixed-length char array that is treated as a NUL-terminated text buffer of Elements
 * characters. SetValue turns a string, an object array holding one string, or an object array of
 * character codes into an array of exactly Elements chars, padding with NUL or truncating. Display
 * and text output stop at the first NUL.
 */
using System;
using System.Linq;

namespace Cognex.PLCDirect
{
    public class CharArrayTag : GenericArrayTag<char>
    {
        public override object DisplayValue
        {
            get
            {
                if (Value == null)
                    return "[]";
                // Characters from the first NUL onward are omitted, so 'A','B',NUL,'C' displays as
                // ['A','B'].
                return string.Format("[{0}]", string.Join(",", Value.TakeWhile(c => c != 0).Select(c => string.Format("'{0}'", c))));
            }
        }

        public override void ClearValue(string defaultString, int defaultInt)
        {
            char newValue = (char)0;
            // Every element gets the first character of defaultString, or NUL when it is empty. An
            // exception raised by a null Value is swallowed.
            if (defaultString.Length > 0)
                newValue = defaultString.ElementAt(0);
            try
            {
                for (int i = 0; i < Value.Length; i++)
                    Value[i] = newValue;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public override string GetValueString()
        {
            try
            {
                string value = new string(Value);
                int pos = -1;
                // Cuts the text at the first NUL, so 'A','B',NUL,'C' gives "AB".
                if ((pos = value.IndexOf((char)0)) >= 0)
                {
                    value = value.Substring(0, pos);
                }
                return value;
            }
            catch
            {
                return null;
            }
        }

        public override bool SetValue(object value, int bit = -1)
        {
            try
            {
                char[] newValue = null;
                if (value is string strValue)
                {
                    // With Elements 5, "ABCDEFG" becomes ABCDE, and "AB" becomes A, B and then
                    // three NULs.
                    newValue = new char[this.Elements];
                    int nLength = Math.Min(strValue.Length, this.Elements);
                    Array.Copy(strValue.ToCharArray(), newValue, nLength);
                }
                else if (value is object[] objValue && objValue.Length == 1 && objValue[0] is string strValue1)
                {
                    // compensate for Eip not packaging results properly as string type - [0]="value" instead of "value"
                    newValue = PLC.TagHelper.CharArrayFromString(strValue1, this.Elements);
                }
                else if (value is object[] objValue2)
                {
                    // compensate for serialized byte-array (or simply ctag.SetValue([0,0,97,98,99]))
                    newValue = new char[this.Elements];
                    // Codes beyond Elements are dropped, so [0,0,97,98,99] with Elements 3 keeps
                    // only 0, 0 and 97. Any code that Convert.ToChar rejects makes the method
                    // return false.
                    int nLength = Math.Min(objValue2.Length, this.Elements);
                    Array.Copy(Array.ConvertAll(objValue2, x => Convert.ToChar(x)), newValue, nLength);
                }

                if (newValue != null)
                {
                    // Only the CharArrayFromString result can differ in length here. Resize pads
                    // it with NUL or truncates it, so a stored Value holds exactly Elements chars.
                    if (newValue.Length != Elements)
                        Array.Resize(ref newValue, this.Elements);
                    this.Value = newValue;
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

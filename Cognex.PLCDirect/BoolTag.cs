/*
 * Holds a single boolean tag value. When the owning PLC's TagHelper is an MBTagHelper, SetValue
 * takes either a bool or a numeric word, and for a word it picks out one bit whose position comes
 * from parsing Address. With any other helper, or with no PLC, it defers to GenericTag.SetValue.
 * Clearing always sets false.
 */
using System;

namespace Cognex.PLCDirect
{
    public class BoolTag : GenericTag<bool>
    {
        public override bool SetValue(object value, int bit = -1)
        {
            MBTagHelper tagHelper = (PLC?.TagHelper as MBTagHelper);
            if (tagHelper != null)
            {
                try
                {
                    if (value is bool)
                    {
                        bool bValue = (bool)value;
                        this.Value = bValue;
                    }
                    else
                    {
                        short nValue;
                        // Only the first element of an array is used, and a value that cannot
                        // become a short makes the method return false.
                        if (value.GetType().IsArray)
                            nValue = (short)Convert.ChangeType(((object[])value)[0], typeof(short));
                        else
                            nValue = (short)Convert.ChangeType(value, typeof(short));

                        char areaCode; int fromAddress; int fromBit; int nLo; int nHi; int nBit;
                        if (!tagHelper.ParseTagAddress(this.Address, out areaCode, out fromAddress, out fromBit, out nLo, out nHi, out nBit))
                            return false;

                        // The mask selects bit nLo - nBit of the word. For example, nLo 15 and
                        // nBit 3 give 1 << 12 = 4096, so a word of 4096 yields true.
                        short nBitMask = (short)(1 << (nLo - nBit));
                        this.Value = (nValue & nBitMask) != 0;
                    }
                    return true; // nothing else to do to set this value
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return base.SetValue(value, bit);
        }

        public override void ClearValue(string defaultString, int defaultInt)
        {
            this.Value = false;
        }
    }
}

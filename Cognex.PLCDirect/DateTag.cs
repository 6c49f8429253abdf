/*
 * Holds a DateTime; clearing uses defaultInt as ticks, so 0 gives DateTime.MinValue.
 */
using System;

namespace Cognex.PLCDirect
{
    public class DateTag : GenericTag<DateTime>
    {
        public override object DisplayValue { get { return Value.ToString("G"); } }
        public override void ClearValue(string defaultString, int defaultInt)
        {
            this.Value = new DateTime(defaultInt);
        }
    }
}

using System;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// Holds a TimeSpan; clearing uses defaultInt as ticks, so 10000000 gives one second.
    /// </summary>
    public class TimeTag : GenericTag<TimeSpan>
    {
        public override object DisplayValue { get { return Value.ToString("g"); } }
        public override void ClearValue(string defaultString, int defaultInt)
        {
            this.Value = new TimeSpan(defaultInt);
        }
    }
}

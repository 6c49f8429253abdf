/*
 * Holds one character; clearing takes defaultString's first character, or NUL if none.
 */
namespace Cognex.PLCDirect
{
    public class CharTag : GenericTag<char>
    {
        public override void ClearValue(string defaultString, int defaultInt)
        {
            // An empty or null defaultString clears to NUL; "ZX" clears to 'Z'.
            if (string.IsNullOrEmpty(defaultString))
            {
                this.Value = (char)0;
            }
            else
            {
                this.Value = defaultString[0];
            }
        }
    }
}

/*
 * Single byte tag that clears from defaultInt, falling back to 0.
 */
namespace Cognex.PLCDirect
{
    public class ByteTag : GenericNumericTag<byte> { }
}

/*
 * Signed 16-bit integer tag; bit-level SetValue supports short values.
 */
namespace Cognex.PLCDirect
{
    public class IntTag : GenericNumericTag<short> { }
}

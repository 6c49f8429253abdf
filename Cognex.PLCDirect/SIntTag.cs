/*
 * Signed 8-bit tag; bit-level SetValue returns false for sbyte.
 */
namespace Cognex.PLCDirect
{
    public class SIntTag : GenericNumericTag<sbyte> { }
}

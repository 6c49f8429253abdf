/*
 * Signed 64-bit tag; bit-level SetValue returns false for long.
 */
namespace Cognex.PLCDirect
{
    public class LIntTag : GenericNumericTag<long> { }
}

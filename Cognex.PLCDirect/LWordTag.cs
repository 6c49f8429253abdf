/*
 * Unsigned 64-bit tag; bit-level SetValue returns false for ulong.
 */
namespace Cognex.PLCDirect
{
    public class LWordTag : GenericNumericTag<ulong> { }
}

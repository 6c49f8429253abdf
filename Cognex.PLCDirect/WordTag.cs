/*
 * Unsigned 16-bit tag; bit-level SetValue supports ushort values.
 */
namespace Cognex.PLCDirect
{
    public class WordTag : GenericNumericTag<ushort> { }
}

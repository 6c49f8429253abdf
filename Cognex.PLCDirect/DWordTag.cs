/*
 * Unsigned 32-bit tag using GenericNumericTag clearing and GenericTag conversion.
 */
namespace Cognex.PLCDirect
{
    public class DWordTag : GenericNumericTag<uint> { }
}

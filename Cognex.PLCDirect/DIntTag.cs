/*
 * Signed 32-bit integer tag using GenericNumericTag clearing and GenericTag conversion.
 */
namespace Cognex.PLCDirect
{
    public class DIntTag : GenericNumericTag<int> { }
}
